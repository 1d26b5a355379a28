/*
 * Stand-in for the paired phone's side of pairing: the phone hands BrileRex its talk account. It asks
 * the talk-service stand-in (stubs/talk) what the phone knows (GET /phone/account: the account, the
 * phone's chat room list and the address-book names) and writes it into BrileRex's config.cfg with
 * BrileRex's own Common.Util.WriteHashtable.
 *
 *     mono PairedPhone.exe <talk service URL> <BrileRex folder>
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: PairedPhone.exe <talk service URL> <BrileRex folder>");
            return 2;
        }
        WebClient client = new WebClient();
        client.Encoding = Encoding.UTF8;
        string json = client.DownloadString(args[0].TrimEnd('/') + "/phone/account");

        Hashtable config = new Hashtable();
        foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)JalvoVan.Framework.MJson.Parse(json))
            config[pair.Key] = pair.Value.ToString();
        Common.Util.WriteHashtable(System.IO.Path.Combine(args[1], "config.cfg"), config);
        Console.WriteLine("config.cfg written for account " + config["myid"]);
        return 0;
    }
}
