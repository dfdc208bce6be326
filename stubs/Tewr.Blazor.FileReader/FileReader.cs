// Stand-in for the Tewr.Blazor.FileReader library (no registry here serves it), written from its callers:
// reads the files chosen in an <input type=file> through its own script, wwwroot/fileReader.js.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Tewr.Blazor.FileReader
{
    /// <summary>
    /// A file-reading service over an `&lt;input type=file&gt;` element, registered as scoped by
    /// AddFileReaderService. Each call goes to a script module that the service imports once and
    /// caches as a task. The element reference is passed first, then any arguments. Files are
    /// listed by a count call and read by index. Reading copies the whole script stream into a
    /// MemoryStream and rewinds it to position 0.
    /// </summary>
    public interface IFileReaderService
    {
        IFileReaderRef CreateReference(ElementReference element);
    }

    public interface IFileReaderRef
    {
        Task<IEnumerable<IFileReference>> EnumerateFilesAsync();
        Task ClearValue();
    }

    public interface IFileReference
    {
        Task<IFileInfo> ReadFileInfoAsync();
        Task<Stream> OpenReadAsync();
        Task<MemoryStream> CreateMemoryStreamAsync();
    }

    public interface IFileInfo
    {
        string Name { get; }
        long Size { get; }
        string Type { get; }
        DateTime? LastModified { get; }
    }

    internal class FileReaderService : IFileReaderService
    {
        private readonly IJSRuntime JS;
        private Task<IJSObjectReference> Module;

        public FileReaderService(IJSRuntime js) { JS = js; }

        internal Task<IJSObjectReference> GetModule() =>
            Module ??= JS.InvokeAsync<IJSObjectReference>("import", "./_content/Tewr.Blazor.FileReader/fileReader.js").AsTask();

        public IFileReaderRef CreateReference(ElementReference element) => new FileReaderRef(this, element);
    }

    internal class FileReaderRef : IFileReaderRef
    {
        private readonly FileReaderService Service;
        internal readonly ElementReference Element;

        public FileReaderRef(FileReaderService service, ElementReference element) { Service = service; Element = element; }

        internal async Task<T> Invoke<T>(string name, params object[] args) =>
            await (await Service.GetModule()).InvokeAsync<T>(name, new object[] { Element }.Concat(args).ToArray());

        public async Task<IEnumerable<IFileReference>> EnumerateFilesAsync()
        {
            var count = await Invoke<int>("count");
            return Enumerable.Range(0, count).Select(index => (IFileReference)new FileReference(this, index)).ToList();
        }

        public async Task ClearValue() => await Invoke<object>("clear");
    }

    internal class FileInfo : IFileInfo
    {
        public string Name { get; set; }
        public long Size { get; set; }
        public string Type { get; set; }
        public DateTime? LastModified { get; set; }
    }

    internal class FileReference : IFileReference
    {
        private readonly FileReaderRef Owner;
        private readonly int Index;

        public FileReference(FileReaderRef owner, int index) { Owner = owner; Index = index; }

        public async Task<IFileInfo> ReadFileInfoAsync() => await Owner.Invoke<FileInfo>("info", Index);

        public async Task<Stream> OpenReadAsync() => await CreateMemoryStreamAsync();

        public async Task<MemoryStream> CreateMemoryStreamAsync()
        {
            var stream = new MemoryStream();
            var content = await Owner.Invoke<IJSStreamReference>("read", Index);
            await using (var source = await content.OpenReadStreamAsync(long.MaxValue))
            {
                await source.CopyToAsync(stream);
            }
            stream.Position = 0;
            return stream;
        }
    }
}

namespace Blazor.FileReader
{
    public static class FileReaderServiceCollectionExtensions
    {
        public static IServiceCollection AddFileReaderService(this IServiceCollection services) =>
            services.AddScoped<Tewr.Blazor.FileReader.IFileReaderService, Tewr.Blazor.FileReader.FileReaderService>();
    }
}
