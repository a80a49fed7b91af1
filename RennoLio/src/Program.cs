/*
 * Starts the process as a Windows service that runs Service1.
 */
using System.ServiceProcess;

namespace RennoLio
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new Service1());
        }
    }
}
