// Stand-in for PlayMaker (global namespace, as the scripts use it without a using): an FSM component
// whose variables hold named bools, made on first ask and kept.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    readonly FsmVariables variables = new FsmVariables();

    public FsmVariables FsmVariables => variables;
}

public class FsmVariables
{
    readonly Dictionary<string, FsmBool> bools = new Dictionary<string, FsmBool>();

    public FsmBool GetFsmBool(string name)
    {
        if (!bools.TryGetValue(name, out var variable)) bools[name] = variable = new FsmBool();
        return variable;
    }
}

public class FsmBool
{
    public bool Value { get; set; }
}
