// Stand-in for the host application's plug-in interface library (PrimeWorks.PlugIn): the plug-in and host
// interfaces and the command object a plug-in hands to its host. Only what WmrDataManager calls.
using System.Collections;

namespace PrimeWorks.PlugIn
{
    /// <summary>A plug-in as the host sees it (the driver only passes it along as a command's source).</summary>
    public interface IPlugBI
    {
    }

    /// <summary>The host: runs a command a plug-in sends it.</summary>
    public interface IHostBI
    {
        object Execute(PlugCmd a_objCmd);
    }

    /// <summary>A command from a plug-in to the host: who sends it, to whom, what, and its parameters.</summary>
    public class PlugCmd
    {
        public PlugCmd(IPlugBI a_objSource, string a_strTarget, string a_strCommand, ArrayList a_objParameters)
        {
            Source = a_objSource;
            Target = a_strTarget;
            Command = a_strCommand;
            Parameters = a_objParameters ?? new ArrayList();
        }

        public IPlugBI Source { get; }
        public string Target { get; }
        public string Command { get; }
        public ArrayList Parameters { get; }
    }
}
