// Stand-in for Blazored.Modal, which NuGet does not serve here: the modal service, the host that
// shows one modal at a time over its child content and cascades a BlazoredModalInstance, whose
// Close() closes it.
using System;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.Modal
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazoredModal(this IServiceCollection services)
        {
            return services.AddScoped<IModalService, ModalService>();
        }
    }

    public class BlazoredModalInstance
    {
        private readonly Action _close;

        public BlazoredModalInstance(Action close)
        {
            _close = close;
        }

        /// <summary>
        /// Close here takes no ModalResult and reports nothing back to whoever called Show;
        /// Blazored.Modal's instance can close with a result for the caller.
        /// </summary>
        public void Close() => _close();
    }

    public class CascadingBlazoredModal : ComponentBase, IDisposable
    {
        private Type? _componentType;
        private string? _title;
        private BlazoredModalInstance? _instance;

        [Inject] private IModalService ModalService { get; set; } = null!;

        [Parameter] public RenderFragment? ChildContent { get; set; }

        protected override void OnInitialized()
        {
            _instance = new BlazoredModalInstance(Close);
            ModalService.OnShow += Show;
        }

        private void Show(Type componentType, string title)
        {
            _componentType = componentType;
            _title = title;
            InvokeAsync(StateHasChanged);
        }

        private void Close()
        {
            _componentType = null;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<BlazoredModalInstance>>(0);
            builder.AddAttribute(1, "Value", _instance);
            builder.AddAttribute(2, "IsFixed", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(4, ChildContent);
                if (_componentType != null)
                {
                    content.OpenElement(5, "div");
                    content.AddAttribute(6, "class", "blazored-modal-overlay");
                    content.OpenElement(7, "div");
                    content.AddAttribute(8, "class", "blazored-modal");
                    content.OpenElement(9, "h3");
                    content.AddContent(10, _title);
                    content.CloseElement();
                    content.OpenComponent(11, _componentType);
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }

        public void Dispose()
        {
            ModalService.OnShow -= Show;
        }
    }
}

namespace Blazored.Modal.Services
{
    public interface IModalService
    {
        event Action<Type, string> OnShow;

        /// <summary>
        /// This stub's Show passes only a title, so the component opens without parameters;
        /// Blazored.Modal also has overloads taking ModalParameters and ModalOptions.
        /// </summary>
        void Show<T>(string title) where T : IComponent;
    }

    public class ModalService : IModalService
    {
        public event Action<Type, string>? OnShow;

        public void Show<T>(string title) where T : IComponent
        {
            OnShow?.Invoke(typeof(T), title);
        }
    }
}
