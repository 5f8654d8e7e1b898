// Stand-in for the common library's command history: each driver call is appended as text, e.g.
// "Utility.SelfTest(TestResult, TestMessage)", and the caller reads the list back.
using System.Collections.Generic;

namespace Agilent.ModularInstruments.Common.Sfp.Dialogs
{
    public class CommandHistory
    {
        private readonly List<string> mCalls = new List<string>();

        public IList<string> Calls => mCalls.AsReadOnly();

        public void AddComCall(string name, params object[] parameters)
        {
            mCalls.Add(parameters.Length == 0 ? name : name + "(" + string.Join(", ", parameters) + ")");
        }
    }
}
