using System;
using System.Configuration;
using System.Threading;

namespace FrimsFormDataLib.Host
{
    /// <summary>
    /// Console host of the REST form-data service (WCF's own activation does not run under Mono):
    /// opens it at the App.config address and runs until the process is stopped.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string address = ConfigurationManager.AppSettings["address"];
            FormDataService.Open(address);
            Console.WriteLine("FormDataService listening at " + address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
