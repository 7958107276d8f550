/*
 * Acts as the entry object of the invoice solution and owns the ProjectContext that the rest of
 * the code shares. The constructor creates the context, and Initialize must run before the
 * component factory, project or loaded settings are used. Its properties read from or write to
 * that context. CustomInitialize passes the same context to externally named custom code.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.Framework;

namespace ICAL.Invoices
{
    public class InvoicesSolution : Solution
    {
        protected ProjectContext ctx;
        protected IComponentFactory componentFactory;

        public override FieldNameMapping FieldNameMapping
        {
            get { return ctx.FieldNameMapping; }
        }

        public IComponentFactory ComponentFactory { get { return componentFactory; } }

        public IProject Project
        {
            get { return ctx.Project; }
        }

        public IProjectSettingStore Settings
        {
            get { return ctx.Settings; }
        }

        public UserExitRegistry UserExits
        {
            get { return ctx.UserExits; }
        }

        public bool IsVerifier
        {
            get { return ctx.ProjectData.IsVerifier; }
            set { ctx.ProjectData.IsVerifier = value; }
        }

        /// <summary>
        /// Becomes true only once Initialize has stored a non-null project.
        /// </summary>
        public bool ProjectConnected { get { return Project != null; } }


        public InvoicesSolution()
        {
            ctx = new ProjectContext();
        }

        public InvoicesSolution(IProjectSettingStore settings)
        {
            this.ctx = new ProjectContext(settings);
        }

        public virtual void Initialize(IComponentFactory componentFactory, IProject project, string connectionstring,
            string EncryptedPassword = null)
        {
            // Order matters: the connection string and password go into the settings before
            // LoadSettings runs, and handlers are registered only after settings are loaded.
            this.componentFactory = componentFactory;

            ctx.ComponentUtils = componentFactory.GetComponentUtils();
            ctx.Project = project;

            ctx.Settings.ConfigDBConnectionString = connectionstring;
            ctx.Settings.ConfigDBEncryptedPassword = EncryptedPassword;
            // Loaded with a null workdoc, so only settings not tied to a document are read here.
            ctx.Settings.LoadSettings((IWorkdoc)null);

            RegisterEventHandlers();
        }
        /// <summary>
        /// The custom class receives this solution's own context, so whatever it changes on it,
        /// user exits included, is seen by all code sharing that context.
        /// </summary>
        public void CustomInitialize(string assembly, string classname)
        {
            var customInit = new Invoices.Custom.CustomInitialization(assembly, classname, ctx.Log);
            customInit.Initialize(this.ctx);
        }

        /// <summary>
        /// Hook for subclasses, called at the end of Initialize; it does nothing here.
        /// </summary>
        protected virtual void RegisterEventHandlers()
        {
        }
    }
}
