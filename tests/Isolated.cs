using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body as a fresh start of the game: the game, the engine stand-in, the start and
/// these tests are loaded anew, so no static state is left over from another test or run.
/// </summary>
public static class Isolated
{
    class Context : AssemblyLoadContext
    {
        public Context() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            bool own = name.Name == "Game" || name.Name == "Stubs" || name.Name == "Start" || name.Name == "Tests";
            return own && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    // The body must not capture locals; the argument carries what it needs.
    public static void Run(Action<string> body, string argument = null)
    {
        var context = new Context();
        try
        {
            var assembly = context.LoadFromAssemblyPath(typeof(Isolated).Assembly.Location);
            var type = assembly.GetType(body.Method.DeclaringType.FullName, true);
            var method = type.GetMethod(body.Method.Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            object target = method.IsStatic ? null : Activator.CreateInstance(type, true);
            method.Invoke(target, new object[] { argument });
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
    }

    public static string NewFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
