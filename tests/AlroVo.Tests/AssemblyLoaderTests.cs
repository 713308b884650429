/*
 * Calls the assembly resolver directly with a name it has embedded, and checks that it returns an
 * assembly that was not loaded from a file. An empty Location is what an assembly loaded from a
 * byte array reports. A name that is not in its table gives null.
 */
using System;
using System.Linq;
using System.Reflection;
using Costura;
using Xunit;

namespace AlroVo.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void ResolvesADependencyFromTheResourcesEmbeddedInTheExe()
        {
            // System.IO.Pipelines is embedded, not copied beside the exe, and nothing here loads it.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "System.IO.Pipelines");

            // The sender is null because the resolver is called directly here rather than through
            // the AppDomain event.
            Assembly resolved = AssemblyLoader.ResolveAssembly(null,
                new ResolveEventArgs("System.IO.Pipelines, Version=8.0.0.0, Culture=neutral, PublicKeyToken=cc7b13ffcd2ddd51"));

            Assert.NotNull(resolved);
            Assert.Equal("System.IO.Pipelines", resolved.GetName().Name);
            Assert.Equal(string.Empty, resolved.Location);
            Assert.Null(AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("NotInTheTable, Version=1.0.0.0")));
        }
    }
}
