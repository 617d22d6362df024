// Stand-in for the ReactiveUI.Fody weaver (the package is not served here). At build time it turns
// every [Reactive] auto-property of a ReactiveObject into one whose setter calls
// IReactiveObjectExtensions.RaiseAndSetIfChanged, so bindings and WhenAny see each change.
// Properties of other types are left as they are.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;

public class ModuleWeaver : BaseModuleWeaver
{
    const string ReactiveAttributeName = "ReactiveUI.Fody.Helpers.ReactiveAttribute";

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override void Execute()
    {
        var raiseAndSet = FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods
            .Single(m => m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4);
        var raiseAndSetRef = ModuleDefinition.ImportReference(raiseAndSet);

        foreach (var type in ModuleDefinition.GetTypes().Where(IsReactiveObject))
        {
            foreach (var property in type.Properties)
            {
                // Only [Reactive] is handled here; the ReactiveUI.Fody weaver also rewrites
                // [ObservableAsProperty] properties, which this one leaves untouched.
                var attribute = property.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == ReactiveAttributeName);
                if (attribute == null || property.SetMethod == null)
                {
                    continue;
                }

                var backingField = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (backingField == null)
                {
                    WriteError($"[Reactive] {type.FullName}.{property.Name} is not an auto-property");
                    continue;
                }

                var fieldRef = type.HasGenericParameters
                    ? new FieldReference(backingField.Name, backingField.FieldType, MakeSelfReference(type))
                    : (FieldReference)backingField;

                var call = new GenericInstanceMethod(raiseAndSetRef);
                call.GenericArguments.Add(MakeSelfReference(type));
                call.GenericArguments.Add(property.PropertyType);

                var body = property.SetMethod.Body;
                body.Instructions.Clear();
                body.Variables.Clear();
                body.ExceptionHandlers.Clear();
                var il = body.GetILProcessor();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldflda, fieldRef);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldstr, property.Name);
                il.Emit(OpCodes.Call, call);
                il.Emit(OpCodes.Pop);
                il.Emit(OpCodes.Ret);

                property.CustomAttributes.Remove(attribute);
            }
        }
    }

    static TypeReference MakeSelfReference(TypeDefinition type)
    {
        if (!type.HasGenericParameters)
        {
            return type;
        }

        var instance = new GenericInstanceType(type);
        foreach (var parameter in type.GenericParameters)
        {
            instance.GenericArguments.Add(parameter);
        }

        return instance;
    }

    static bool IsReactiveObject(TypeDefinition type)
    {
        for (var current = type; current != null; current = current.BaseType?.Resolve())
        {
            if (current.Interfaces.Any(i => i.InterfaceType.FullName == "ReactiveUI.IReactiveObject"))
            {
                return true;
            }
        }

        return false;
    }
}
