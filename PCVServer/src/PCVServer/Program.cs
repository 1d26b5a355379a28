/*
 * Starts SServer with the program folder, the port and media folder from the first two arguments,
 * and "1234"; fewer than two arguments exit.
 */
namespace PCVServer
{
    internal class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                return;
            }
            string[] startArgs = new string[4];
            startArgs[0] = Common.Path.AppPath;
            startArgs[1] = args[0];
            startArgs[2] = args[1];
            startArgs[3] = "1234";
            SServer.Program.start(startArgs);
        }
    }
}
