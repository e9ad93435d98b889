/*
 * Defines the assembly attribute the runtime reads to skip access checks to named assemblies.
 */
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
internal sealed class IgnoresAccessChecksToAttribute : Attribute {
	public IgnoresAccessChecksToAttribute(string assemblyName) {
	}
}
