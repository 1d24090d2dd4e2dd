/*
 * Renders a welcome panel that describes the mind-mapping tool, its keyboard shortcuts and its use
 * of cookies, ending with a Continue button. Clicking the button calls a JavaScript function to
 * record the first visit and then closes the modal through the cascaded modal instance. The render
 * tree is built by hand. ShowForm starts true and is only set by its initializer, so the panel
 * renders whenever the component does.
 */
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace MapMyTime.Components
{
	public class WelcomeModal : ComponentBase
	{

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (ShowForm)
			{
				// The sequence numbers 0 to 14 are fixed for each position in the tree so that
				// Blazor's diffing can match frames between renders. They must stay unique and in
				// increasing order if markup is added.
				builder.AddMarkupContent(0, "\t");
				builder.OpenElement(1, "div");
				builder.AddAttribute(2, "class", "simple-form");
				builder.AddMarkupContent(3, "\r\n\t\t");
				builder.AddMarkupContent(4, "<p>\r\n\t\t\tMap My Time is an easy to use mind mapping tool.  Create visualisations of\r\n\t\t\tideas and notes and configure them in a way that makes sense to you.\r\n\t\t</p>\r\n\t\t");
				builder.AddMarkupContent(5, "<p>\r\n\t\t\tClick or tap to create a new note.  Notes will link if they are created close\r\n\t\t\tto each other.  Drag the links and notes to change the map.\r\n\t\t</p>\r\n\t\t");
				builder.AddMarkupContent(6, "<p>Use Shift + Alt + ⬅⬆⬇➡ (the Arrow Keys) to navigate around the map and quickly create new notes.</p>\r\n\t\t");
				builder.AddMarkupContent(7, "<p>Check the Help page to for more detailed instructions and to see an example map</p>\r\n\t\t<p></p>\r\n\t\t");
				builder.AddMarkupContent(8, "<p>\r\n\t\t\tThis site uses cookies to improve the browsing experience and to analyze our\r\n\t\t\twebsite traffic. By using Map My Time you accept our use of cookies\r\n\t\t</p>\r\n\t\t");
				builder.OpenElement(9, "button");
				// The callback targets this component, so Blazor re-renders it after CloseForm
				// runs.
				builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseForm));
				builder.AddAttribute(11, "class", "btn btn-primary");
				builder.AddContent(12, "Continue");
				builder.CloseElement();
				builder.AddMarkupContent(13, "\r\n\t");
				builder.CloseElement();
				builder.AddMarkupContent(14, "\r\n");
			}
		}

		/// <summary>
		/// Supplied by the enclosing Blazored modal, and null! only silences nullable warnings.
		/// CloseForm therefore relies on this component being shown as modal content.
		/// </summary>
		[CascadingParameter] private BlazoredModalInstance BlazoredModal { get; set; } = null!;
		private bool ShowForm { get; set; } = true;

		private void CloseForm()
		{
			// The call is not awaited, so the modal closes without waiting for the JavaScript to
			// finish.
			JSRuntime.InvokeAsync<object>("D3TimeMapUtilities.setFirstVisit");

			BlazoredModal.Close();
		}

		[Inject] private IJSRuntime JSRuntime { get; set; } = null!;
		[Inject] private IModalService ModalService { get; set; } = null!;
	}
}
