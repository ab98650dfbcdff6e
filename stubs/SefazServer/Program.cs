// Stand-in for the SEFAZ web services: runs the local server until the input closes. The address it
// prints goes into LORLAREN_SEFAZ_URL for the program.
using System;

namespace SefazServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var servidor = new Servidor(args.Length > 0 ? int.Parse(args[0]) : 0))
            {
                Console.WriteLine(servidor.Url);
                Console.In.ReadToEnd();
            }
        }
    }
}
