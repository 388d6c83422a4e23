// Copies reference assemblies without their ReferenceAssemblyAttribute: Mono skips a reference
// assembly, so without these copies no type whose members name a WPF type can load in the tests.
// The copies hold metadata only; no WPF code runs under Mono.
// striprefs.exe <target folder> <assembly>...
using System.IO;
using System.Linq;
using Mono.Cecil;

class StripRefs
{
    static void Main(string[] args)
    {
        for (int i = 1; i < args.Length; i++)
        {
            ModuleDefinition m = ModuleDefinition.ReadModule(args[i]);
            CustomAttribute ca = m.Assembly.CustomAttributes.FirstOrDefault(c => c.AttributeType.Name == "ReferenceAssemblyAttribute");
            if (ca != null) m.Assembly.CustomAttributes.Remove(ca);
            m.Write(Path.Combine(args[0], Path.GetFileName(args[i])));
        }
    }
}
