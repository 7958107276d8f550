using ICAL.Framework.Logger;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Custom
{
	/// <summary>
	/// Loads a customer's <see cref="ICustomInitializer"/> by assembly and class name and lets it
	/// initialize project contexts.
	/// </summary>
	public class CustomInitialization
	{
		private readonly ICustomInitializer initializer;

		/// <summary>
		/// An assembly or class that can't be loaded is logged, and Initialize then does nothing.
		/// </summary>
		public CustomInitialization(string assemblyName, string className, ILogger log)
		{
			initializer = new AssemblyUtils(log).CreateInstance<ICustomInitializer>(assemblyName, className, true);
		}

		public void Initialize(ProjectContext ctx)
		{
			initializer?.Initialize(ctx);
		}
	}
}
