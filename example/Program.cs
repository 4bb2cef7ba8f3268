// The engine's part of a run: builds the match scene, loads the team data, and takes commands from
// standard input, one a line, running frames at 50 a second. The README lists the commands.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // The team file is the first argument, else Teams.json beside the executable.
        Scene.Build(Scene.LoadTeams(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Teams.json")));
        string line;
        // Each line runs on its own; an exception is printed and reading goes on until input ends.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception e)
            {
                // Methods and property setters called by reflection wrap the script's exception in
                // TargetInvocationException, so the inner message is shown.
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
    }

    public static void Run(string line)
    {
        // A blank line gives no words, so FirstOrDefault is null and nothing runs.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "click":
                Click(words[1], words.Skip(2).ToArray());
                break;
            case "set":
                Set(words[1], string.Join(" ", words.Skip(2)));
                break;
            case "wait":
                // "wait 1.5" gives 75 Steps of 0.02; Step scales each by Time.timeScale, so at
                // 0.65 they advance game time about 0.975 seconds.
                for (int frames = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * 50); frames > 0; frames--)
                {
                    Engine.Step(0.02f);
                }
                break;
            case "trigger":
                // Stages a contact without physics: the second object's Collider goes to the first
                // object's OnTriggerEnter.
                Need(words[1]).SendMessage("OnTriggerEnter", Need(words[2]).GetComponent<Collider>());
                break;
            case "hit":
                Need(words[1]).SendMessage("OnCollisionEnter", new Collision(Need(words[2])));
                break;
            case "show":
                GameObject shown = Need(words[1]);
                Console.WriteLine(shown.name + " position " + shown.transform.position + (shown.activeInHierarchy ? " active" : " inactive"));
                Show(shown);
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    static GameObject Need(string name)
    {
        // When names clash, the active object is chosen.
        return Scene.Find(name) ?? throw new ArgumentException("no object " + name);
    }

    // A UI button: the public method on the object's component that has it.
    static void Click(string target, string[] args)
    {
        // Split at the last dot: "GameController.StartMatch" gives object GameController and
        // method StartMatch.
        int dot = target.LastIndexOf('.');
        string methodName = target.Substring(dot + 1);
        foreach (Component component in Need(target.Substring(0, Math.Max(dot, 0))).GetComponents<Component>())
        {
            // Matches on name and parameter count only; the first component in GetComponents order
            // with a match wins.
            MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                object result = method.Invoke(component, method.GetParameters().Select((p, i) => Parse(args[i], p.ParameterType)).ToArray());
                // An IEnumerator result, such as from EndHalf, does nothing until started, so it
                // runs as a coroutine over later frames.
                if (result is IEnumerator routine)
                {
                    ((MonoBehaviour)component).StartCoroutine(routine);
                }
                return;
            }
        }
        throw new ArgumentException("no method " + target);
    }

    static void Set(string target, string value)
    {
        // All but the last two parts form the object name:
        // "GameController.GameController.HalfDuration" picks object GameController, component
        // GameController, field HalfDuration.
        string[] parts = target.Split('.');
        Component component = Need(string.Join(".", parts.SkipLast(2))).GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[^2])
            ?? throw new ArgumentException("no component " + parts[^2]);
        MemberInfo member = component.GetType().GetMember(parts[^1]).FirstOrDefault() ?? throw new ArgumentException("no member " + parts[^1]);
        if (member is FieldInfo field)
        {
            field.SetValue(component, Parse(value, field.FieldType));
        }
        else if (member is PropertyInfo property)
        {
            property.SetValue(component, Parse(value, property.PropertyType));
        }
    }

    /// <summary>
    /// Vector3 is written "1,0,2.5" without spaces; other types parse in invariant culture, so
    /// decimals use a dot.
    /// </summary>
    static object Parse(string text, Type type)
    {
        if (type == typeof(Vector3))
        {
            float[] xyz = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        return type == typeof(bool) ? bool.Parse(text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    // Each public field and property of the object's components, and of its children's.
    static void Show(GameObject gameObject)
    {
        // Transform is skipped since the show command already printed its position.
        foreach (Component component in gameObject.GetComponents<Component>().Where(c => c.GetType() != typeof(Transform)))
        {
            // Leaves out members inherited from UnityEngine.Object and Component, such as name and
            // gameObject.
            foreach (MemberInfo member in component.GetType().GetMembers().Where(m => m.DeclaringType != typeof(UnityEngine.Object) && m.DeclaringType != typeof(Component)))
            {
                if (member is FieldInfo field && !field.IsStatic)
                {
                    Console.WriteLine(component.GetType().Name + "." + field.Name + " = " + Format(field.GetValue(component)));
                }
                else if (member is PropertyInfo property && property.GetIndexParameters().Length == 0)
                {
                    Console.WriteLine(component.GetType().Name + "." + property.Name + " = " + Format(property.GetValue(component)));
                }
            }
        }
        // Children follow, depth first.
        foreach (Transform child in gameObject.transform)
        {
            Show(child.gameObject);
        }
    }

    static string Format(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            // Unity objects print only their name rather than their members.
            case UnityEngine.Object o:
                return o.name;
            // String precedes IEnumerable, or it would print as a list of characters.
            case string text:
                return text;
            case IEnumerable items:
                // Elements are formatted recursively, so a Transform array prints as "[Corner0,
                // Corner1, Corner2, Corner3]".
                return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
            case IFormattable number:
                // Invariant culture matches what Parse reads back.
                return number.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString();
        }
    }
}
