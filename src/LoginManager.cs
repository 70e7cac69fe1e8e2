using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using global::DalviTra;

namespace DalviTra
{
    [Export("IloginManager", typeof(IloginManager)), SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "IsLogin"), SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    public class LoginManager : IloginManager
    {
        private System.WeakReference weakView;

        public UserControl GetLoginPage()
        {
            // The view models are re-initialised only when the host's current page is the login
            // portal page. This runs before the cached view is returned, so a reused view still
            // gets the Init calls.
            if (PageManager.Instance.CurrentPage == PageType.LoginPortalPage)
            {
                DrasaRaContainerVM.Instance.Init();
                DrasaRaVM.Instance.Init();
            }
            UserControl target;
            // The view is held weakly. While it is alive the same instance is returned; once it
            // has been collected, a new one is built and cached.
            if (((this.weakView != null) && (this.weakView.Target != null)) && ((target = this.weakView.Target as UserControl) != null))
            {
                return target;
            }
            DrasaRaContainerView ap = new DrasaRaContainerView();
            this.weakView = new System.WeakReference(ap);
            return ap;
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
