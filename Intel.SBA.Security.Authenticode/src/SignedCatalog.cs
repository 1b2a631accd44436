using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Reflection;

namespace Intel.SBA.Security.Authenticode
{
    public class SignedCatalog : ComposablePartCatalog
    {
        /// <summary>
        /// Receives error reports from callers of this catalog; it can be set but never read from
        /// outside.
        /// </summary>
        public static Action<string, string> OnError { private get; set; }

        readonly AggregateCatalog _aggregateCatalog = new AggregateCatalog();

        /// <summary>
        /// This class implements a custom composable part catalog. It inherits from the 
        /// ComposablePartCatalog class which can be used with MEF to load assemblies
        /// containing the custom plugin. In addition to that, this catalog verify that 
        /// the assembly references only signed assemblies
        /// </summary>
        /// <param name="assemblies">paths to the plugins assemblies</param>
        public SignedCatalog(IEnumerable<string> assemblies)
        {
            // BaseDirectory ends with a separator, so GetDirectoryName returns the directory
            // itself without the trailing slash.
            var shellDir = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            var safeCode = new SafeCode();
            try
            {
                foreach (var assemblyFile in assemblies)
                {
                    try
                    {
                        // Reflection-only load lets the references be inspected without running
                        // any code from the plugin.
                        var assembly = Assembly.ReflectionOnlyLoadFrom(assemblyFile);
                                             
                        //check that the plugin does not reference any none signed methods 
                        safeCode.ValidateReferencedAssembliesSignature(assembly, shellDir, 0, String.Empty, true);

                        // Loaded for execution only after the reference check has passed.
                        var assemblyCatalog = new AssemblyCatalog(assemblyFile);
                        // Assemblies that contain no parts are not added to the catalog.
                        if (assemblyCatalog.Parts.Count() > 0) // no support for export only plugins
                            _aggregateCatalog.Catalogs.Add(assemblyCatalog);
                    }
                    catch (Exception e)
                    {
                        // The plugin is left out; the caller learns why through OnError.
                        if (OnError != null)
                            OnError(assemblyFile, e.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get { return _aggregateCatalog.Parts; }
        }

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return _aggregateCatalog.GetExports(definition);
        }
    }
}
