// SServer's pages use the one page base of the program, cssp._Base.
namespace SServer.cssp { public class _Base : global::cssp._Base { } }
