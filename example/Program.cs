// The host's console driver: registers the scenes, loads MainMenu on a new install and carries out the commands
// read from standard input, one a line, printing what they show.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        EngineLoop.LoadScene("MainMenu");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                string output = Execute(line);
                if (output != null)
                    Console.WriteLine(output);
            }
            catch (Exception e)
            {
                // Methods run by Call through reflection wrap their exceptions in
                // TargetInvocationException, so the inner message is printed. An error prints one
                // line and reading goes on.
                Console.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }
    }

    public static string Execute(string line)
    {
        // At most two parts, so the rest keeps its spaces for paths such as Canvas/Play Button.
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        string[] args = rest.Split(' ');
        switch (words[0])
        {
            case "wait":
                // Seconds become steps of 1/60: wait 0.5 gives 30 steps, while wait 0.001 rounds
                // 0.06 to 0 and steps nothing.
                for (int i = (int)Math.Round(Number(args[0]) * 60); i > 0; i--)
                    EngineLoop.Step(1 / 60f);
                return null;
            case "press": EngineLoop.Press(Point(args)); return null;
            case "drag": EngineLoop.Drag(Point(args)); return null;
            case "release": EngineLoop.Release(Point(args)); return null;
            case "click":
                Button button = Find(rest).GetComponent<Button>();
                // A non-interactable button, or one under an inactive parent, is skipped without
                // an error.
                if (button.interactable && button.gameObject.activeInHierarchy)
                    button.onClick.Invoke();
                return null;
            case "set":
                (string path, string value) = Split(rest);
                GameObject target = Find(path);
                // Split takes the value after the last space, so set Canvas/Settings/Settings
                // Container/Sound Slider/Slider 0.5 sets 0.5. An object without a Slider must hold
                // a Toggle and be given true or false.
                if (target.GetComponent<Slider>() != null)
                    target.GetComponent<Slider>().value = Number(value);
                else
                    target.GetComponent<Toggle>().isOn = bool.Parse(value);
                return null;
            case "call":
                // The remaining words are joined into one argument. With none, null makes each
                // parameter receive its DefaultValue.
                Call(args[0], args.Length > 1 ? string.Join(" ", args.Skip(1)) : null);
                return null;
            case "text": return Find(rest).GetComponent<Text>().text;
            case "active": return Find(rest).activeInHierarchy.ToString();
            case "prefs":
                return string.Join(Environment.NewLine, PlayerPrefs._values.Select(p => p.Key + " = " + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            case "scene": return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            case "move":
                // The last three words are x, y and z and the words before them form the path, so
                // move Canvas/Play Button 1 2 3 works.
                Find(string.Join(" ", args[..^3])).transform.position = new Vector3(Number(args[^3]), Number(args[^2]), Number(args[^1]));
                return null;
            case "turn":
                Transform turned = Find(string.Join(" ", args[..^1])).transform;
                turned.localEulerAngles = new Vector3(turned.localEulerAngles.x, turned.localEulerAngles.y, Number(args[^1]));
                return null;
            case "hit":
                // Both names are single words here, and the second object needs a Collider.
                Find(args[0]).SendMessage("OnCollisionEnter", new Collision(Find(args[1]).GetComponent<Collider>()));
                return null;
            default:
                return "unknown command: " + words[0];
        }
    }

    // A path starts at an object of that name, a root first; "#N" is child N; inactive objects count.
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        // false orders before true, so a root beats a deeper object of the same name. With no
        // match t is null and stays null through the walk.
        Transform t = EngineLoop.Objects().Where(g => g.name == parts[0]).OrderBy(g => g.transform.parent != null).FirstOrDefault()?.transform;
        foreach (string part in parts.Skip(1))
            t = t == null ? null : part.StartsWith("#") ? t.GetChild(int.Parse(part.Substring(1))) : t.Find(part);
        return t?.gameObject ?? throw new ArgumentException("no object at " + path);
    }

    // Calls the public method, or sets the public field, of the scene's component of that type.
    static void Call(string typeAndMember, string argument)
    {
        (string typeName, string member) = (typeAndMember.Split('.')[0], typeAndMember.Split('.')[1]);
        // The type is matched by its short name, and the first component found wins when several
        // share it.
        Component component = UnityEngine.Object.FindObjectsOfType<Component>()
            .FirstOrDefault(c => c.GetType().Name == typeName) ?? throw new ArgumentException("no " + typeName + " in the scene");
        FieldInfo field = component.GetType().GetField(member);
        // A public field is tried first, so it wins over a method of the same name.
        if (field != null)
        {
            field.SetValue(component, Convert.ChangeType(argument, field.FieldType, CultureInfo.InvariantCulture));
            return;
        }
        MethodInfo method = component.GetType().GetMethod(member) ?? throw new ArgumentException("no " + typeAndMember);
        // The one argument is converted for each parameter, so all of them receive the same value.
        object[] values = method.GetParameters().Select(p => argument == null ? p.DefaultValue
            : Convert.ChangeType(argument, p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        method.Invoke(component, values);
    }

    /// <summary>
    /// Cuts at the last space: "Canvas/A B 0.5" gives ("Canvas/A B", "0.5"). Text without a space
    /// makes Substring(0, -1) throw.
    /// </summary>
    static (string, string) Split(string text) => (text.Substring(0, text.LastIndexOf(' ')), text.Substring(text.LastIndexOf(' ') + 1));
    /// <summary>
    /// Invariant culture reads a decimal point the same whatever the machine's locale.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    static Vector3 Point(string[] args) => new Vector3(Number(args[0]), Number(args[1]), 0);
}
