/*
 * A WiX Burn bootstrapper application that gathers the bundle's command-line arguments into the
 * engine string variable "CommandLineArgs", then runs an install. Run starts Detect, and each
 * completion callback starts the next phase, so the order is Detect, Plan(Install), Apply, then
 * Quit with the apply status. An exception thrown inside Run is logged with its stack trace, and
 * the bundle quits with exit code 1.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Resources;
using System.Security.Principal;
using Microsoft.Win32;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

[assembly: BootstrapperApplication(typeof(SfxArgPassingBA.SfxArgPassingBA))]

namespace SfxArgPassingBA
{
    public class SfxArgPassingBA : BootstrapperApplication
    {
        protected override void Run()
        {
            try
            {
                int maxArgLength = 4000; // characters per argument
                int maxTotalLength = 32000; //total size of all accepted arguments counted together
                StringBuilder commandlineargs = new StringBuilder();
                string[] arglist = Command.GetCommandLineArgs();
                string acceptedargs;

                // Arguments ending in "_ssw" have that suffix removed before they are passed on.

                for (int i = 0; i < arglist.Length; ++i)
                {
                    // An argument longer than 4000 characters is logged and dropped, and the
                    // remaining arguments are still processed.
                    if (arglist[i].Length > maxArgLength)
                    {
                        Log(arglist[i] + " Error: Characters per argument exceeded. Input ignored");

                    }
                    else if (arglist[i].EndsWith("_ssw"))
                    {
                        // The space test runs on the full argument and the suffix is cut
                        // afterwards, so "my dir_ssw" becomes "\"my dir\" ". Every entry ends in a
                        // space, which keeps the arguments separated.
                        commandlineargs.AppendFormat(arglist[i].Contains(" ") ? "\"{0}\" " : "{0} ", arglist[i].Substring(0, arglist[i].Length - 4));
                    }
                    else
                    {
                        commandlineargs.AppendFormat(arglist[i].Contains(" ") ? "\"{0}\" " : "{0} ", arglist[i]);
                    }
                }
                acceptedargs = commandlineargs.ToString();
                // The total counts the added quotes and trailing spaces. If it is exceeded, the
                // variable is left unset but detection still runs.
                if (acceptedargs.Length > maxTotalLength) 
                { 
                    Log("Error: Character limit exceeded");
                }
                else
                {
                    this.Engine.StringVariables["CommandLineArgs"] = acceptedargs;
                }
                // Detection runs whether or not the variable was set, and OnDetectComplete
                // continues from here.
                this.Engine.Detect();
            }
            catch (Exception ex)
            {
                Log("Exception occured: " + ex.Message);
                Log(ex.StackTrace);
                this.Engine.Quit(1);
            }
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            Log("Callback: OnDetectComplete");
            Log("    Status: " + args.Status);

            // The detect status is only logged, and planning goes ahead as Install regardless.
            this.Engine.Plan(LaunchAction.Install);
        }

        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
        {
            Log("Callback: OnPlanPackageBegin");
            Log("    PackageId: " + args.PackageId);
            Log("    Result:    " + args.Result);
            Log("    State:     " + args.State);

            // Force our package to request install
            args.State = RequestState.Present;
        }

        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            Log("Callback: OnPlanComplete");
            Log("    Status: " + args.Status);

            // Apply is given a zero window handle.
            this.Engine.Apply(System.IntPtr.Zero);
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            Log("Callback: OnApplyComplete");
            Log("    Restart: " + args.Restart);
            Log("    Result:  " + args.Result);
            Log("    Status:  " + args.Status);

            // The apply status becomes the bundle's exit code.
            this.Engine.Quit(args.Status);
        }

        private void Log(string message)
        {
            message = (null == message) ? "<null>" : message; // make sure the message is not null.
            // The prefix marks these entries among the engine's own log lines.
            message = " ** BA Log ** " + message;
            this.Engine.Log(LogLevel.Standard, message);
        }
    }
}
