/*
 * Sets up each test: the static constructor registers the scenes once, and each instance resets
 * the engine loop, sends console output into Output so tests can look for logged lines, and fixes
 * the UI culture to en-US. Dispose puts the console back. Tests run one at a time because this
 * console and static state are shared. The helpers drive scenes through Program's commands and
 * read objects by hierarchy path.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts on a new install and plays the example's scenes with the driver's commands.
public abstract class GameTest : IDisposable
{
    readonly TextWriter _console = Console.Out;
    protected readonly StringWriter Output = new StringWriter();

    static GameTest() => Scenes.Register();

    protected GameTest()
    {
        EngineLoop.Reset();
        Console.SetOut(Output);
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
    }

    public void Dispose() => Console.SetOut(_console);

    protected static void Load(string scene, float seconds = 2)
    {
        EngineLoop.LoadScene(scene);
        // Invariant culture keeps the decimal point, so a wait of 0.5 becomes "wait 0.5" and never
        // "wait 0,5".
        Do("wait " + seconds.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Runs the commands in order and joins their non-null answers with newlines. A list of
    /// commands that print nothing gives an empty string.
    /// </summary>
    protected static string Do(params string[] commands) =>
        string.Join("\n", commands.Select(Program.Execute).Where(o => o != null));

    protected static GameObject Obj(string path) => Program.Find(path);
    protected static T Get<T>(string path) => Program.Find(path).GetComponent<T>();
    protected static string Text(string path) => Get<Text>(path).text;
    protected static bool Active(string path) => Program.Find(path).activeInHierarchy;
    protected static string LastSound(string path) => Get<AudioSource>(path).lastPlayedClip?.name;
}
