/*
 * A Component that pairs a parent IComponent with a string identifier, both set once at
 * construction and exposed read-only.
 */
using System.ComponentModel;

namespace ObroVik.Design
{
    internal class PretenderComponent : Component
    {
        private IComponent parent;
        private string nameId = string.Empty;

        public PretenderComponent(IComponent parent, string nameId)
        {
            this.parent = parent;
            // A null identifier is stored as an empty string, so NameId never returns null.
            this.nameId = nameId ?? string.Empty;
        }

        public string NameId
        {
            get
            {
                return this.nameId;
            }
        }

        public IComponent Parent
        {
            get
            {
                return this.parent;
            }
        }
    }
}
