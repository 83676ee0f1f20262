// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Apewer
{

    /// <summary>Threads, disposal and reflection helpers.</summary>
    public static class RuntimeUtility
    {

        static string _dataPath;

        /// <summary>The "data" folder beside the program (created when read).</summary>
        public static string DataPath
        {
            get
            {
                var path = _dataPath ?? Path.Combine(AppContext.BaseDirectory, "data");
                try { Directory.CreateDirectory(path); } catch { }
                return path;
            }
            set { _dataPath = value; }
        }

        /// <summary>Runs the action on a background thread (a thread of its own when long running); its exception is logged.</summary>
        public static void InBackground(Action action, bool longRunning = false)
        {
            if (action == null) return;
            ThreadStart run = () =>
            {
                try { action(); }
                catch (Exception ex) { Logger.Write("RuntimeUtility", "InBackground", ex); }
            };
            if (longRunning)
            {
                var thread = new Thread(run) { IsBackground = true };
                thread.Start();
            }
            else ThreadPool.QueueUserWorkItem(_ => run());
        }

        /// <summary>Disposes the object (each item of a collection), ignoring its exceptions.</summary>
        public static void Dispose(object value, bool flush = false)
        {
            if (value == null) return;
            if (value is IDisposable disposable)
            {
                if (flush && value is Stream stream) { try { stream.Flush(); } catch { } }
                try { disposable.Dispose(); } catch { }
                return;
            }
            if (value is IEnumerable items && !(value is string)) foreach (var item in items) Dispose(item, flush);
        }

        /// <summary>Invokes the method; the exception that the method throws is thrown as it is.</summary>
        public static object Invoke(MethodInfo method, object instance, object[] parameters = null)
        {
            if (method == null) return null;
            try { return method.Invoke(instance, parameters); }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        public static T GetAttribute<T>(MemberInfo member, bool inherit = false) where T : Attribute
        {
            if (member == null) return null;
            return member.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
        }

        public static T GetAttribute<T>(ParameterInfo parameter, bool inherit = false) where T : Attribute
        {
            if (parameter == null) return null;
            return parameter.GetCustomAttributes(typeof(T), inherit).OfType<T>().FirstOrDefault();
        }

        /// <summary>The types of the assembly (only the public ones with onlyExported); types that fail to load are left out.</summary>
        public static Type[] GetTypes(Assembly assembly, bool onlyExported = false)
        {
            if (assembly == null) return new Type[0];
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
            return onlyExported ? types.Where(x => x.IsVisible).ToArray() : types;
        }

        public static bool IsAnonymousType(Type type)
        {
            if (type == null) return false;
            return type.IsDefined(typeof(CompilerGeneratedAttribute), false) && type.IsGenericType && type.Name.Contains("AnonymousType");
        }

        /// <summary>Runs the action and returns the milliseconds it took.</summary>
        public static long Evaluate(Action action)
        {
            var watch = Stopwatch.StartNew();
            action?.Invoke();
            watch.Stop();
            return watch.ElapsedMilliseconds;
        }

    }

}
