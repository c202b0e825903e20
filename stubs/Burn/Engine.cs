// Stands in for the WiX Burn engine, which runs on Windows only.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class Engine : RealProxy
    {
        private Dictionary<string, string> variables = new Dictionary<string, string>();
        private IBootstrapperApplication application;
        private RequestState state;

        public Engine() : base(typeof(IBootstrapperEngine))
        {
        }

        public static void Main(string[] args)
        {
            // Burn fills the command line from native code.
            object command = new Command();
            typeof(Command).GetField("wzCommandLine", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, String.Join(" ", args));
            Command unboxed = (Command)command;

            Engine engine = new Engine();
            engine.application = new BootstrapperApplicationFactory().Create((IBootstrapperEngine)engine.GetTransparentProxy(), ref unboxed);
            engine.application.OnStartup();
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            switch (call.MethodName)
            {
                case "Log":
                    // The level argument is ignored and every message goes to the console, whereas
                    // Burn writes to its log file.
                    Console.WriteLine(call.Args[1]);
                    break;
                case "SetVariableString":
                    this.variables[(string)call.Args[0]] = Marshal.PtrToStringUni((IntPtr)call.Args[1]);
                    break;
                case "Detect":
                    // Completes detection at once with no begin or per-package callbacks, which
                    // the real Burn engine sends first.
                    this.application.OnDetectComplete(0);
                    break;
                case "Plan":
                    // The chain holds one package.
                    this.state = RequestState.None;
                    this.application.OnPlanPackageBegin("Package", ref this.state);
                    this.application.OnPlanComplete(0);
                    break;
                case "Apply":
                    // The package's install command is [CommandLineArgs].
                    string commandLine;
                    this.variables.TryGetValue("CommandLineArgs", out commandLine);
                    Console.WriteLine("Package " + this.state + ": " + commandLine);
                    this.application.OnApplyComplete(0, ApplyRestart.None);
                    break;
                case "Quit":
                    Environment.Exit((int)call.Args[0]);
                    break;
                default:
                    return new ReturnMessage(new NotImplementedException(call.MethodName), call);
            }
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }
}
