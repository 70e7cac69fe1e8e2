/*
 * Exported through MEF under the contract name IloginManager, this class supplies the login page.
 * It re-initialises the container and login view models when the portal page is current, then
 * returns one cached DrasaRaContainerView that it holds only weakly.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace DalviTra
{
    [Export("IloginManager", typeof(IloginManager)), SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IsLogin"), SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public class LoginManager : IloginManager
    {
        /// <summary>
        /// The reference is weak so the cached view can be collected. Once it is collected,
        /// GetLoginPage builds and caches a new view.
        /// </summary>
        private System.WeakReference weakView;

        public UserControl GetLoginPage()
        {
            if (PageManager.Instance.CurrentPage == PageType.LoginPortalPage)
            {
                DrasaRaContainerVM.Instance.Init();
                DrasaRaVM.Instance.Init();
            }
            UserControl target;
            if (this.weakView != null && (target = this.weakView.Target as UserControl) != null)
            {
                return target;
            }
            DrasaRaContainerView view = new DrasaRaContainerView();
            this.weakView = new System.WeakReference(view);
            return view;
        }

        public UserControl GetSubPage(string subKey)
        {
            return null;
        }

        public void LoginDialog(System.Action<bool> finish)
        {
        }
    }
}
