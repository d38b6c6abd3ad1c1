using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace MetroSidebarLib.Utilities.Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// One instance a user: a named mutex marks the first instance, and a later launch hands its
    /// command line to it through a named pipe.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + "-" + Environment.UserName;
            _mutex = new Mutex(true, name, out bool isFirst);
            if (isFirst)
            {
                new Thread(() => Listen(name)) { IsBackground = true }.Start();
            }
            else
            {
                SendArguments(name, Environment.GetCommandLineArgs());
            }
            return isFirst;
        }

        public static void Cleanup()
        {
            if (_mutex != null)
            {
                _mutex.Dispose();
                _mutex = null;
            }
        }

        private static void SendArguments(string name, string[] args)
        {
            try
            {
                // This launch holds the foreground, so the running instance may take it (ASFW_ANY).
                WinAPI.AllowSetForegroundWindow(-1);
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
                {
                    pipe.Connect(3000);
                    using (BinaryWriter writer = new BinaryWriter(pipe))
                    {
                        writer.Write(args.Length);
                        foreach (string arg in args)
                            writer.Write(arg);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Could not reach the running instance: " + ex.Message);
            }
        }

        private static void Listen(string name)
        {
            while (true)
            {
                try
                {
                    List<string> args = new List<string>();
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (BinaryReader reader = new BinaryReader(pipe))
                        {
                            int count = reader.ReadInt32();
                            for (int i = 0; i < count; i++)
                                args.Add(reader.ReadString());
                        }
                    }
                    Application application = Application.Current;
                    if (application != null)
                        application.Dispatcher.BeginInvoke(new Action(() => ((TApplication)application).SignalExternalCommandLineArgs(args)));
                }
                catch (Exception ex)
                {
                    Logger.Log("Single instance pipe: " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
