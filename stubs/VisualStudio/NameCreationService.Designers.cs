// Stand-in for the name service of Visual Studio's designer host
// (System.ComponentModel.Design.Serialization.INameCreationService): a new component is named
// after its class with the leading capitals in lower case and the first free number
// ("OBDELIXCommandBar" -> "obdelixCommandBar1"), as the WinForms designer names them.
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Linq;

namespace VisualStudio.Stubs
{
    public class NameCreationService : INameCreationService
    {
        public string CreateName(IContainer container, Type dataType)
        {
            string name = dataType.Name;
            int upper = 0;
            while (upper < name.Length && char.IsUpper(name[upper]))
                upper++;
            // Keep the capital that starts the next word: "OBDELIXCommand" -> "obdelix" + "Command".
            if (upper > 1 && upper < name.Length)
                upper--;
            string stem = name.Substring(0, Math.Max(upper, 1)).ToLowerInvariant() + name.Substring(Math.Max(upper, 1));
            for (int i = 1; ; i++)
            {
                string candidate = stem + i;
                if (container == null || container.Components.Cast<IComponent>().All(c => c.Site == null || !string.Equals(c.Site.Name, candidate, StringComparison.OrdinalIgnoreCase)))
                    return candidate;
            }
        }

        public bool IsValidName(string name)
        {
            if (string.IsNullOrEmpty(name) || !(char.IsLetter(name[0]) || name[0] == '_'))
                return false;
            return name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        public void ValidateName(string name)
        {
            if (!IsValidName(name))
                throw new ArgumentException("'" + name + "' is not a valid name.");
        }
    }
}
