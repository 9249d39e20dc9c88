// Stands in for CorePCL (not served): service locator, file storage, system info and debug log,
// with only the members 015 and the QI client library stand-in call.
using System;
using System.Collections.Generic;
using System.IO;

namespace CorePCL
{
    public class ServiceLocator
    {
        public static ServiceLocator Instance { get; } = new ServiceLocator();

        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public void Register<T>(T service) where T : class
        {
            lock (_services)
                _services[typeof(T)] = service;
        }

        public T Resolve<T>() where T : class
        {
            lock (_services)
                return _services.TryGetValue(typeof(T), out var s) ? (T)s : null;
        }
    }

    /// <summary>Storage of the client's files (form cache, attachments), by relative name.</summary>
    public interface IIsolatedStorage
    {
        bool FileExists(string name);
        Stream OpenRead(string name);
        Stream Create(string name);
        void DeleteFile(string name);
    }

    /// <summary>IIsolatedStorage on a folder of the file system (default: App_Data/QIClient in the application's folder).</summary>
    public class FileSystemStorage : IIsolatedStorage
    {
        public FileSystemStorage() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "QIClient")) { }

        public FileSystemStorage(string rootDir)
        {
            RootDir = rootDir;
        }

        public string RootDir { get; }

        string FullName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return Path.Combine(RootDir, name);
        }

        public bool FileExists(string name) => File.Exists(FullName(name));

        public Stream OpenRead(string name) => File.OpenRead(FullName(name));

        public Stream Create(string name)
        {
            Directory.CreateDirectory(RootDir);
            return File.Create(FullName(name));
        }

        public void DeleteFile(string name)
        {
            if (FileExists(name))
                File.Delete(FullName(name));
        }
    }

    public interface ISystemInfoService
    {
        string Version { get; }
        void SetKeepScreenOn(bool enabled);
    }

    public interface ILogger
    {
        void Write(string message);
    }

    public class SystemDiagnosticsDebugLogger : ILogger
    {
        public void Write(string message) => System.Diagnostics.Debug.WriteLine(message);
    }

    public class Log
    {
        public static Log Instance { get; } = new Log();

        ILogger _logger;

        public void Init(ILogger logger) => _logger = logger;

        public void Write(string message) => _logger?.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message);
    }
}
