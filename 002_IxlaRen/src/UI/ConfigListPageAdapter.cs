using System;
using System.Windows.Forms;

namespace IxlaRen.UI
{
	/// <summary>
	/// Delegate accepting callbacks from the UI code whenever a change in the structure has been committed
	/// </summary>
	public delegate void ControlChangedDelegate (object sender);
	
	/// <summary>
	/// Interface that specifies the serices/properties/events of a page in the configration dialog
	/// </summary>
	public interface IConfigPage
	{
		bool Initialized { get;}
		bool IsValid {get;}
		void Init();
		void Apply();
		void OnClose();
		void UpdateDisplay();
	}
	
	/// <summary>
	/// Extended interface that devolves more responsibility to the container
	/// </summary>
	public interface IConfigPage2: IConfigPage
	{
		bool IsChanged {get;}
		/// <summary>
		/// The only settable property on the page.
		/// </summary>
		bool AlwaysInitMode {get; set;}
		
		/// <summary>
		/// Handlers get only the sender; no event arguments are passed.
		/// </summary>
		event ControlChangedDelegate ControlChanged;
		bool ValidateLeavePage();
		void ResetChangedAndInitialized();
		void SelectForURIProcessing (string address);
		/// <summary>
		/// The message defaults to null, so callers may navigate without one.
		/// </summary>
		void OnNavigatedTo (string message=null);
	}
}
