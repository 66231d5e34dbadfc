using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads a scene through the start's own code and plays it with the start's input commands.</summary>
static class Play
{
    public static readonly List<string> logs = new List<string>();
    public static readonly List<int> loads = new List<int>();

    public static void Load(int sceneIndex, int seed = 1)
    {
        GameController.curMusic = BGM_Database.titleTheme;
        GameController.curLocationID = 0;
        BGM_Controller.musicTime = new float[7];
        SelectedInterfaceController.ResetSelectInterface();
        logs.Clear();
        loads.Clear();
        Debug.output = logs.Add;
        Engine.sceneLoaded = loads.Add;
        Random.InitState(seed);
        Game.Start(sceneIndex);
        loads.Clear();
    }

    public static void Do(params string[] commands)
    {
        foreach (string command in commands) Game.Command(command);
        Assert.Empty(Engine.errors);
    }

    public static T Get<T>(string objectName) where T : class => Engine.Find(objectName).GetComponent<T>();

    public static bool Active(string objectName) => Engine.Find(objectName).activeSelf;

    public static AudioSource Music => Engine.Find("GameController").GetComponents<AudioSource>()[0];
    public static AudioSource Sounds => Engine.Find("GameController").GetComponents<AudioSource>()[2];

    /// <summary>Runs frames a tenth of a second at a time until the condition holds, for at most a minute.</summary>
    public static void Until(System.Func<bool> condition)
    {
        for (int i = 0; i < 600 && !condition(); i++) Do("wait 0.1");
    }

    /// <summary>Calls a script's private method, for the rules the jobs rest on.</summary>
    public static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
}
