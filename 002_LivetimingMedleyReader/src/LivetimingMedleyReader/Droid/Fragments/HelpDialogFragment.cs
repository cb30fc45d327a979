/*
 * Shows a help dialog built from the fragment_help layout, closed by its button. OnViewCreated
 * only stores the button. OnResume attaches the click handler and OnPause removes it, so the
 * button is live only while the dialog is resumed. A click calls Dismiss to close the dialog.
 */
using System;

using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using Microsoft.Extensions.Logging;
using Android.Widget;

using static LivetimingHub.Helpers.LoggerExtensions;
using System.Threading;

namespace LivetimingMedleyReader.Droid.Fragments
{
    public class HelpDialogFragment : DialogFragment
    {
        /// <summary>
        /// The logger comes from the shared StartUp service provider while fields are initialized,
        /// so that provider must be built before any instance is constructed.
        /// </summary>
        private readonly ILogger<HelpDialogFragment> Logger = (ILogger<HelpDialogFragment>)StartUp.ServiceProvider.GetService(typeof(ILogger<HelpDialogFragment>));
        private Button _button;

        public HelpDialogFragment()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnCreateView");
            Logger.LogDebug($"[{Thread.CurrentThread.ManagedThreadId}] OnCreateView");

            return inflater?.Inflate(Resource.Layout.fragment_help, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            Logger.ModuleCalled("OnViewCreated");

            if (view == null) return;

            _button = (Button)view.FindViewById(Resource.Id.help_button1);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            Logger.ModuleCalled("Button_Click");
            Dismiss();
        }
        
        public override void OnResume()
        {
            Logger.ModuleCalled("OnResume");
            base.OnResume();

            // Attaching here and detaching in OnPause keeps one handler across pause and resume
            // cycles. Attaching twice would run Button_Click twice per tap.
            if (_button != null) _button.Click += Button_Click;
        }

        public override void OnPause()
        {
            Logger.ModuleCalled("OnPause");
            base.OnPause();

            if (_button != null) _button.Click -= Button_Click;
        }
    }
}
