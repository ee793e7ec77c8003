using System;
using EnvDTE;

namespace ObroVik.Extensions.Design
{
    /// <summary>
    /// What OBDELIXProgIdEditor hands to its asynchronous AddFromTemplate: the project, the item
    /// template's path and the new item's file name.
    /// </summary>
    internal class AddItemEventArgs : EventArgs
    {
        private Project project;
        private string template;
        private string newItemName;

        public AddItemEventArgs(Project project, string template, string newItemName)
        {
            this.project = project;
            this.template = template;
            this.newItemName = newItemName;
        }

        public Project Project
        {
            get { return project; }
        }

        public string Template
        {
            get { return template; }
        }

        public string NewItemName
        {
            get { return newItemName; }
        }
    }
}
