/*
 * Sets Brazilian Portuguese (pt-BR) as the culture for number, date and text formatting before the
 * application starts. It applies the culture to the current thread, to threads created later, and
 * to the WPF Language property. It also turns on two Npgsql compatibility switches.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace Lorlaren.UI.Desktop
{
    /// <summary>
    /// Lógica interna para App.xaml
    /// </summary>
    public partial class App
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var culture = new CultureInfo("pt-Br");
            Thread.CurrentThread.CurrentCulture = (culture);
            Thread.CurrentThread.CurrentUICulture = culture;

            // These defaults cover threads created after this point, such as the Task.Run work in
            // the login window.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            // Without this override, WPF bindings format values as en-US whatever the thread
            // culture is. OverrideMetadata may only be called once for a type, and OnStartup runs
            // once.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            AppContext.SetSwitch("Npgsql.EnableStoredProcedureCompatMode", true);
            // The Ado code writes DateTime values of any kind into timestamp columns.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            // The switches are set before base.OnStartup so they are in place before the first
            // window and any connection it opens.
            base.OnStartup(e);
        }
    }
}
