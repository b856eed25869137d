// Stand-in for the in-house engine's start-up (DRARAVAN.Reflection): registers the network message types found by reflection.
using System;
using System.Reflection;
using DRARAVAN.Net;

namespace DRARAVAN.Reflection
{
    public static class CommonAssembly
    {
        /// <summary>Registers the Message types of every loaded assembly that builds on the engine.</summary>
        public static void Initalize()
        {
            string engine = typeof(Message).Assembly.GetName().Name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
                {
                    if (reference.Name == engine)
                    {
                        Message.RegisterAll(assembly);
                    }
                }
            }
        }
    }
}
