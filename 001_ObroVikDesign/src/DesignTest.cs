/*
 * Add-in module that keeps a component container for its designer-built parts, creating it at
 * construction or on demand and disposing it along with the module.
 */
namespace ObroVik.Design
{
    using System.ComponentModel;
    using System.ComponentModel.Design;
    
    [Designer(typeof(AddinModuleDesigner), typeof(IRootDesigner))]
    public class DesignTest : ObroVik.MSO.OBDELIXAddinModule
    {
        private System.ComponentModel.IContainer components;

        public DesignTest()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registering in the given container first means that disposing that container also
        /// disposes this module.
        /// </summary>
        public DesignTest(System.ComponentModel.IContainer container)
        {
            // Required for Windows.Forms Class Composition Designer support
            container.Add(this);
            this.InitializeComponent();
        }

        public override System.ComponentModel.IContainer GetContainer()
        {
            // Recreates the container when it is null, so GetContainer never returns null.
            if (null == this.components)
            {
                this.components = new System.ComponentModel.Container();
            }

            return this.components;
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
