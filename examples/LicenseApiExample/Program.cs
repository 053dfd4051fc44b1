/*
 * Runs the licence library once from the command line. It builds one controller for tool index 1
 * and prints the tool and module states. It then adds, validates and grows storage for one item,
 * and writes a licence request for two modules. A licence file is activated only when its path is
 * given as the first argument. Every call that can fail shares one error string passed by ref.
 */
using System;
using System.Collections.Generic;
using LicenseApi;

namespace LicenseApiExample
{
    // A host tool's part: asks the library for its licence state, writes a request for the
    // vendor and, given the licence file that comes back, activates it.
    class Program
    {
        static void Main(string[] args)
        {
            var controller = new LicenseController(1, "Security Tool");
            Console.WriteLine("Tool licence: " + controller.GetLicenceStatus());
            Console.WriteLine("Module 'Cloud Backup': " + controller.GetModuleStatus(1, "Cloud Backup"));

            // Cleared before each ref call so a message left by an earlier call is not printed
            // again.
            string error = "";
            ItemStatus added = controller.GetItemStatusOnAddItem(1, "Cloud Backup", "report.pdf", ref error);
            Console.WriteLine("Add item 'report.pdf': " + added + " " + error);

            error = "";
            bool valid = controller.ValidateItemAndStorage(1, "Cloud Backup", "report.pdf", 1024, ref error);
            Console.WriteLine("Validate item and 1 KB storage: " + valid + " " + error);

            error = "";
            bool grown = controller.UpdateStorage(1, "Cloud Backup", "report.pdf", 1024, ref error);
            Console.WriteLine("Grow storage of 'report.pdf' by 1 KB: " + grown + " " + error);

            var request = new List<SubscriptionRequestModel>
            {
                new SubscriptionRequestModel { ModuleIndex = 1, ModelName = "Cloud Backup", pricingType = PricingType.Storage },
                new SubscriptionRequestModel { ModuleIndex = 2, ModelName = "File Sync", pricingType = PricingType.Account }
            };
            Console.WriteLine("Licence request written to: " + controller.GenerateCustomLicenceRequest(request));

            // Without an argument the run ends after writing the request.
            if (args.Length > 0)
            {
                error = "";
                bool activated = controller.ActivateLicense(args[0], ref error);
                Console.WriteLine("Activate '" + args[0] + "': " + activated + " " + error);
            }
        }
    }
}
