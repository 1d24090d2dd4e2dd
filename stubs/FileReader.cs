// Stand-in for Blazor.FileReader, which NuGet does not serve here: reads the files chosen in an
// <input type="file"> through FileReader.js, the stand-in's own script.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazor.FileReader
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddFileReaderService(this IServiceCollection services)
        {
            return services.AddScoped<IFileReaderService, FileReaderService>();
        }
    }

    public interface IFileReaderService
    {
        FileReaderReference CreateReference(ElementReference element);
    }

    public class FileReaderService : IFileReaderService
    {
        private readonly IJSRuntime _jsRuntime;

        public FileReaderService(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public FileReaderReference CreateReference(ElementReference element) => new FileReaderReference(_jsRuntime, element);
    }

    public class FileReaderReference
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly ElementReference _element;

        public FileReaderReference(IJSRuntime jsRuntime, ElementReference element)
        {
            _jsRuntime = jsRuntime;
            _element = element;
        }

        public async Task<IEnumerable<FileReference>> EnumerateFilesAsync()
        {
            var count = await _jsRuntime.InvokeAsync<int>("blazorFileReader.count", _element);
            return Enumerable.Range(0, count).Select(index => new FileReference(_jsRuntime, _element, index)).ToList();
        }
    }

    public class FileReference
    {
        private readonly IJSRuntime _jsRuntime;
        private readonly ElementReference _element;
        private readonly int _index;

        public FileReference(IJSRuntime jsRuntime, ElementReference element, int index)
        {
            _jsRuntime = jsRuntime;
            _element = element;
            _index = index;
        }

        public async Task<Stream> OpenReadAsync()
        {
            // This stub reads the chosen file as text and re-encodes it as UTF-8, so non-text
            // content may not come back byte for byte; Blazor.FileReader's stream gives the file's
            // raw bytes.
            var text = await _jsRuntime.InvokeAsync<string>("blazorFileReader.readText", _element, _index);
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }
    }
}
