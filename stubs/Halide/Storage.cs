// Stand-in for the Halide library's Storage members (MapPath, MakeCacheBuster, DirectoryCopy,
// DirectoryPurge), written from the callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Halide
{
    public static class Storage
    {
        /// <summary>The web root of the app serving httpContext (its IWebHostEnvironment), or null.</summary>
        private static string WebRoot(HttpContext httpContext)
        {
            var env = httpContext?.RequestServices?.GetService<IWebHostEnvironment>();
            if (env == null) return null;
            if (!string.IsNullOrEmpty(env.WebRootPath)) return env.WebRootPath;
            return string.IsNullOrEmpty(env.ContentRootPath) ? null : Path.Combine(env.ContentRootPath, "wwwroot");
        }

        /// <summary>The physical path under the web root for a site path such as "/" or "/css/app.css".</summary>
        public static string MapPath(string path, HttpContext httpContext)
        {
            string root = WebRoot(httpContext) ?? Path.Combine(AppContext.BaseDirectory, "wwwroot");
            string relative = (path ?? "").Split('?', '#')[0].TrimStart('~').TrimStart('/', '\\').Replace('/', Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(relative.Length == 0 ? root : Path.Combine(root, relative));
            return full.Length > 1 ? full.TrimEnd(Path.DirectorySeparatorChar) : full;
        }

        /// <summary>The site file's last-write time under the web root (hex ticks), else defaultValue.</summary>
        public static string MakeCacheBuster(string path, HttpContext httpContext, string defaultValue)
        {
            if (string.IsNullOrWhiteSpace(path) || path.Contains("://") || path.StartsWith("//")) return defaultValue;
            if (WebRoot(httpContext) == null) return defaultValue;
            try
            {
                string file = MapPath(path, httpContext);
                return File.Exists(file) ? File.GetLastWriteTimeUtc(file).Ticks.ToString("x") : defaultValue;
            }
            catch (Exception e) when (e is IOException || e is ArgumentException || e is NotSupportedException || e is UnauthorizedAccessException)
            {
                return defaultValue;
            }
        }

        /// <summary>Copies files (overwriting), recursing when copySubDirs, skipping ignorePaths folders and ignoreFilenames.</summary>
        public static Task DirectoryCopy(string sourcePath, string destinationPath, bool copySubDirs,
            IEnumerable<string> ignorePaths = null, IEnumerable<string> ignoreFilenames = null)
        {
            var skipPaths = new HashSet<string>((ignorePaths ?? Enumerable.Empty<string>())
                .Select(p => p.Replace('\\', '/').Trim('/')), StringComparer.OrdinalIgnoreCase);
            var skipFiles = new HashSet<string>(ignoreFilenames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            return Task.Run(() => CopyFolder(new DirectoryInfo(sourcePath), sourcePath, destinationPath, copySubDirs, skipPaths, skipFiles));
        }

        private static void CopyFolder(DirectoryInfo source, string sourceRoot, string destination, bool recursive,
            HashSet<string> skipPaths, HashSet<string> skipFiles)
        {
            if (!source.Exists) throw new DirectoryNotFoundException("Source folder not found: " + source.FullName);
            Directory.CreateDirectory(destination);
            foreach (var file in source.GetFiles())
            {
                if (!skipFiles.Contains(file.Name)) file.CopyTo(Path.Combine(destination, file.Name), true);
            }
            if (!recursive) return;
            foreach (var folder in source.GetDirectories())
            {
                string relative = Path.GetRelativePath(sourceRoot, folder.FullName).Replace('\\', '/');
                if (skipPaths.Contains(folder.Name) || skipPaths.Contains(relative)) continue;
                CopyFolder(folder, sourceRoot, Path.Combine(destination, folder.Name), true, skipPaths, skipFiles);
            }
        }

        /// <summary>Deletes everything inside the folder, keeping the folder itself.</summary>
        public static Task DirectoryPurge(string path) => Task.Run(() =>
        {
            var folder = new DirectoryInfo(path);
            if (!folder.Exists) return;
            foreach (var file in folder.GetFiles()) file.Delete();
            foreach (var sub in folder.GetDirectories()) sub.Delete(true);
        });
    }
}
