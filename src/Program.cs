using System;
using System.ServiceModel;
using System.Threading;

namespace Telbeno.Lmo.UsaService {
    /// <summary>
    /// The start: serves UsaBusinessService at the endpoint of App.config until Enter is pressed or the process ends.
    /// </summary>
    public static class Program {
        public static ServiceHost Start() {
            ServiceHost host = new ServiceHost(typeof(UsaBusinessService));
            host.Open();
            return host;
        }

        public static void Main() {
            using (ServiceHost host = Start()) {
                Console.WriteLine("UsaService serves IUserStorageService at " + host.Description.Endpoints[0].Address + "; press Enter to stop.");
                if (Console.ReadLine() == null) {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
        }
    }
}
