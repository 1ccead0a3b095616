using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Each test runs in a process of its own, as every start of the program is one: the engine
/// stand-in and the game's static classes start fresh. The test's body runs in the child.
/// </summary>
public static class World
{
    private const string ChildVariable = "GAME_TEST_CHILD";

    public static string Data { get; private set; }

    /// <summary>Exceptions thrown in scripts, which the engine logs and goes on.</summary>
    public static readonly List<string> Errors = new List<string>();

    /// <summary>
    /// In the test runner: runs the calling test again in a new process (with its case's
    /// arguments), fails with its output when it fails, and returns true. In that process: returns false, so the test's body runs.
    /// </summary>
    public static bool Forked(object test, object[] args = null, [CallerMemberName] string method = null)
    {
        if (Environment.GetEnvironmentVariable(ChildVariable) != null) {
            return false;
        }
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(typeof(World).Assembly.Location);
        start.ArgumentList.Add(test.GetType().FullName);
        start.ArgumentList.Add(method);
        foreach (object arg in args ?? new object[0]) {
            start.ArgumentList.Add(Convert.ToString(arg, CultureInfo.InvariantCulture));
        }
        start.Environment[ChildVariable] = "1";
        using (Process process = Process.Start(start)) {
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, output + error.Result);
        }
        return true;
    }

    /// <summary>The child process: runs one test method with the arguments of its case.</summary>
    public static int Main(string[] args)
    {
        object test = Activator.CreateInstance(typeof(World).Assembly.GetType(args[0]));
        MethodInfo method = test.GetType().GetMethod(args[1]);
        object[] values = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i + 2])
            : Convert.ChangeType(args[i + 2], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        try {
            method.Invoke(test, values);
            // An exception that the engine caught in a script fails the test too.
            if (Errors.Count > 0) {
                Console.Error.WriteLine(string.Join("\n", Errors));
                return 1;
            }
            return 0;
        } catch (TargetInvocationException e) {
            Console.Error.WriteLine(e.InnerException);
            return 1;
        }
    }

    /// <summary>A new, empty data folder.</summary>
    public static string NewData()
    {
        Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        return Data;
    }

    /// <summary>Starts the program as the host does, on the given data folder (a new one when null).</summary>
    public static HostApp Launch(string data = null, bool dev = false, string version = "1.0.0", bool editor = false)
    {
        Data = data ?? NewData();
        HostApp app = new HostApp();
        string screen = app.Start(new HostSettings { DataFolder = Data, DevelopmentBuild = dev, Version = version, Editor = editor, ShowLog = Environment.GetEnvironmentVariable("TEST_LOG") != null });
        if (screen.Contains("log: Exception")) {
            Errors.Add(screen);
        }
        StubEngine.Output += line => {
            if (line.StartsWith("Exception")) {
                Errors.Add(line);
            }
        };
        return app;
    }

    /// <summary>A real restart: the program in a new process on the same data folder; its output.</summary>
    public static string Restart(params string[] commands)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string arg in new[] { typeof(HostApp).Assembly.Location, "--quiet", "--data", Data }) {
            start.ArgumentList.Add(arg);
        }
        using (Process process = Process.Start(start)) {
            process.StandardInput.Write(string.Join("\n", commands) + "\n");
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }
    }

    /// <summary>Starts the program and presses play.</summary>
    public static HostApp LaunchGame(string data = null, bool dev = false)
    {
        HostApp app = Launch(data, dev);
        app.Execute("click PlayButton");
        return app;
    }

    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    public static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    /// <summary>Records the engine's log from now on.</summary>
    public static List<string> Record()
    {
        List<string> lines = new List<string>();
        StubEngine.Output += lines.Add;
        return lines;
    }

    /// <summary>What the analytics backends logged in the data folder.</summary>
    public static string Analytics() => File.ReadAllText(Path.Combine(Data, "analytics.log"));
}
