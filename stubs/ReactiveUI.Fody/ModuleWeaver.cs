// Stand-in for the ReactiveUI.Fody weaver: a [Reactive] auto-property's setter becomes
// RaiseAndSetIfChanged(ref backingField, value, name); an [ObservableAsProperty] getter reads the
// helper that ToPropertyEx stores in the added field "$Name". Types come from the module being
// woven and its references, never from the build host.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
        yield return "netstandard";
        yield return "mscorlib";
    }

    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        var extensions = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions");
        var raiseAndSet = ModuleDefinition.ImportReference(extensions.Methods.Single(m =>
            m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4));
        var helperType = FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1");
        var getValue = helperType.Properties.Single(p => p.Name == "Value").GetMethod;

        foreach (var type in ModuleDefinition.GetTypes().Where(t => t.HasProperties && !t.HasGenericParameters))
        {
            foreach (var property in type.Properties)
            {
                if (Has(property, "ReactiveAttribute"))
                {
                    WeaveReactive(type, property, raiseAndSet);
                }
                else if (Has(property, "ObservableAsPropertyAttribute"))
                {
                    WeaveObservableAsProperty(type, property, helperType, getValue);
                }
            }
        }
    }

    private static bool Has(PropertyDefinition property, string attribute) =>
        property.CustomAttributes.Any(a => a.AttributeType.Name == attribute && a.AttributeType.Namespace == "ReactiveUI.Fody.Helpers");

    private void WeaveReactive(TypeDefinition type, PropertyDefinition property, MethodReference raiseAndSet)
    {
        var field = type.Fields.SingleOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
        if (field == null || property.SetMethod == null)
        {
            WriteError($"[Reactive] {type.FullName}.{property.Name} must be an auto-property with a setter.");
            return;
        }

        var call = new GenericInstanceMethod(raiseAndSet);
        call.GenericArguments.Add(type);
        call.GenericArguments.Add(property.PropertyType);

        var body = property.SetMethod.Body;
        body.Instructions.Clear();
        var il = body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, field);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, call);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);
    }

    private void WeaveObservableAsProperty(TypeDefinition type, PropertyDefinition property, TypeDefinition helperType, MethodDefinition getValue)
    {
        var helper = ModuleDefinition.ImportReference(helperType).MakeGenericInstanceType(property.PropertyType);
        var field = new FieldDefinition("$" + property.Name, FieldAttributes.Private, helper);
        type.Fields.Add(field);

        var value = ModuleDefinition.ImportReference(getValue);
        value.DeclaringType = helper;

        // Until ToPropertyEx has run the getter answers the type's default.
        var body = property.GetMethod.Body;
        body.Instructions.Clear();
        body.Variables.Clear();
        var fallback = new VariableDefinition(property.PropertyType);
        body.Variables.Add(fallback);
        body.InitLocals = true;
        var il = body.GetILProcessor();
        var read = il.Create(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, field);
        il.Emit(OpCodes.Brtrue_S, read);
        il.Emit(OpCodes.Ldloc, fallback);
        il.Emit(OpCodes.Ret);
        il.Append(read);
        il.Emit(OpCodes.Ldfld, field);
        il.Emit(OpCodes.Callvirt, value);
        il.Emit(OpCodes.Ret);
    }
}
