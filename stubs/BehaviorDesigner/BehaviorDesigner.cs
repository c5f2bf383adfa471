// Stand-in for Behavior Designer (BehaviorDesigner.Runtime): stored values only, no tree runs. A
// BehaviorTree takes copies of its ExternalBehavior's variables when that is assigned and keeps what
// the code sets in them; the global variables come from the GlobalVariables asset registered as the
// resource "BehaviorDesignerGlobalVariables" (an empty one when there is none).
// An ExternalBehavior in a JSON asset bundle lists its variables with their classes:
//   { "type": "BehaviorDesigner.Runtime.ExternalBehavior", "data": { "Variables": [
//       { "$type": "BehaviorDesigner.Runtime.SharedInt", "Name": "Team", "Value": 0 }, ... ] } }
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        internal abstract void SetValue(object value);

        internal SharedVariable Clone()
        {
            return (SharedVariable)MemberwiseClone();
        }

        internal static SharedVariable Find(List<SharedVariable> variables, string name)
        {
            return variables.Find(v => v != null && v.Name == name);
        }
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        public T Value { get; set; }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(T) : (T)value;
        }
    }

    public class SharedInt : SharedVariable<int>
    {
    }

    public class SharedFloat : SharedVariable<float>
    {
    }

    public class SharedTransform : SharedVariable<Transform>
    {
    }

    /// <summary>A behavior tree asset; here only its variables.</summary>
    public class ExternalBehavior : ScriptableObject
    {
        /// <summary>Host-facing: the tree's variables (the asset's data).</summary>
        public List<SharedVariable> Variables = new List<SharedVariable>();
    }

    /// <summary>The tree component: keeps its variables; the tree is never run.</summary>
    public class BehaviorTree : MonoBehaviour
    {
        ExternalBehavior externalBehavior;
        List<SharedVariable> variables = new List<SharedVariable>();

        public ExternalBehavior ExternalBehavior
        {
            get { return externalBehavior; }
            set
            {
                externalBehavior = value;
                variables = new List<SharedVariable>();
                if (value == null) return;
                foreach (var v in value.Variables)
                {
                    if (v != null) variables.Add(v.Clone());
                }
            }
        }

        public SharedVariable GetVariable(string name)
        {
            return SharedVariable.Find(variables, name);
        }

        /// <summary>Puts the variable in place of the one of that name; a null clears that one's value.</summary>
        public void SetVariable(string name, SharedVariable item)
        {
            var old = GetVariable(name);
            if (item == null)
            {
                old?.SetValue(null);
                return;
            }
            item.Name = name;
            if (old != null) variables[variables.IndexOf(old)] = item;
            else variables.Add(item);
        }
    }

    public class GlobalVariables : ScriptableObject
    {
        static GlobalVariables instance;

        /// <summary>Host-facing: the global variables (the asset's data).</summary>
        public List<SharedVariable> Variables = new List<SharedVariable>();

        static GlobalVariables()
        {
            Host.ResetHooks += () => instance = null;
        }

        public static GlobalVariables Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Resources.Load<GlobalVariables>("BehaviorDesignerGlobalVariables") ?? CreateInstance<GlobalVariables>();
                }
                return instance;
            }
        }

        public SharedVariable GetVariable(string name)
        {
            return SharedVariable.Find(Variables, name);
        }
    }
}

namespace BehaviorDesigner.Runtime.Tasks
{
    /// <summary>Declared so that the scripts' "using BehaviorDesigner.Runtime.Tasks" names a namespace; unused.</summary>
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }
}
