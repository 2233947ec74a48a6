// Stands in for Mirror's weaver: rewrites SyncVar stores, Command authority checks, Server/ClientCallback guards and TargetRpc callers in the compiled game assembly
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

string path = args[0], pdb = Path.ChangeExtension(path, ".pdb");
bool symbols = File.Exists(pdb);
var resolver = new DefaultAssemblyResolver();
foreach (string a in args.Skip(1)) resolver.AddSearchDirectory(Directory.Exists(a) ? a : Path.GetDirectoryName(Path.GetFullPath(a)));
ModuleDefinition module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)), new ReaderParameters
{
    AssemblyResolver = resolver, ReadSymbols = symbols, SymbolStream = symbols ? new MemoryStream(File.ReadAllBytes(pdb)) : null
});
AssemblyNameReference mirror = module.AssemblyReferences.FirstOrDefault(r => r.Name == "Mirror");
if (mirror == null || module.GetType("MirrorWoven") != null) return;
TypeDefinition weaved = resolver.Resolve(mirror).MainModule.GetType("Mirror.Weaved");
MethodReference Import(string name) => module.ImportReference(weaved.Methods.First(m => m.Name == name));
MethodReference set = Import("Set"), command = Import("Command"), target = Import("Target"), untarget = Import("Untarget"), active = Import("Active");
CustomAttribute Find(ICustomAttributeProvider p, string name) => p.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == $"Mirror.{name}Attribute");

foreach (MethodDefinition method in module.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody).ToList())
{
    MethodBody body = method.Body;
    ILProcessor il = body.GetILProcessor();
    body.SimplifyMacros();
    foreach (Instruction i in body.Instructions.ToList())
        if (i.OpCode == OpCodes.Stfld && i.Operand is FieldDefinition f && Find(f, "SyncVar") != null && !(method.IsConstructor && method.DeclaringType == f.DeclaringType))
        {
            i.OpCode = OpCodes.Ldtoken;
            il.InsertAfter(i, il.Create(OpCodes.Call, new GenericInstanceMethod(set) { GenericArguments = { f.FieldType } }));
        }
    Instruction first = body.Instructions[0];
    CustomAttribute cmd = Find(method, "Command");
    if (cmd != null && !cmd.Fields.Concat(cmd.Properties).Any(a => a.Name == "requiresAuthority" && false.Equals(a.Argument.Value)))
        foreach (Instruction i in new[] { il.Create(OpCodes.Ldarg_0), il.Create(OpCodes.Ldstr, method.Name), il.Create(OpCodes.Call, command), il.Create(OpCodes.Brtrue, first), il.Create(OpCodes.Ret) })
            il.InsertBefore(first, i);
    bool server = Find(method, "ServerCallback") != null;
    if (server || Find(method, "ClientCallback") != null)
        foreach (Instruction i in new[] { il.Create(server ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0), il.Create(OpCodes.Call, active), il.Create(OpCodes.Brtrue, first), il.Create(OpCodes.Ret) })
            il.InsertBefore(first, i);
    // A TargetRpc's body stays and runs where it is called, between Target and Untarget in a
    // finally block, whereas Mirror's weaver replaces the body with code that sends a message for
    // the target client to run.
    if (Find(method, "TargetRpc") != null)
    {
        var previous = new VariableDefinition(target.ReturnType);
        body.Variables.Add(previous);
        Instruction ret = il.Create(OpCodes.Ret), handler = il.Create(OpCodes.Ldloc, previous);
        foreach (Instruction i in body.Instructions.Where(i => i.OpCode == OpCodes.Ret).ToList())
        {
            i.OpCode = OpCodes.Leave;
            i.Operand = ret;
        }
        foreach (Instruction i in new[] { il.Create(OpCodes.Ldarg_0), il.Create(OpCodes.Call, target), il.Create(OpCodes.Stloc, previous) })
            il.InsertBefore(first, i);
        foreach (Instruction i in new[] { handler, il.Create(OpCodes.Call, untarget), il.Create(OpCodes.Endfinally), ret })
            il.Append(i);
        body.ExceptionHandlers.Add(new ExceptionHandler(ExceptionHandlerType.Finally) { TryStart = first, TryEnd = handler, HandlerStart = handler, HandlerEnd = ret });
    }
    body.OptimizeMacros();
}
module.Types.Add(new TypeDefinition("", "MirrorWoven", TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object));
module.Write(path, new WriterParameters { WriteSymbols = symbols });
System.Console.WriteLine($"Mirror weaver: wove {path}");
