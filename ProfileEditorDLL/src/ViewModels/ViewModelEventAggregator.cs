/*
 * Static relay that lets separate view models signal each other without holding references. Each
 * method invokes its matching static event if it has subscribers and otherwise does nothing.
 * Because the events are static, subscribers stay reachable until they unsubscribe.
 */
using System;

namespace ProfileEditorDLL.ViewModels {
    public static class ViewModelEventAggregator {
        public static event Action<Guid> OnDblClickNewProfile;

        public static void DblClickNewProfile(Guid pSolution) {
            if (OnDblClickNewProfile != null) OnDblClickNewProfile(pSolution);
        }

        public static event Action<string> OnDblClickRecentProfile;

        public static void DblClickRecentProfile(string profile) {
            if (OnDblClickRecentProfile != null) OnDblClickRecentProfile(profile);
        }

        public static event Action<bool, string> OnShowModal;


        public static void ShowModal(bool show, string message) {
            if (OnShowModal != null) OnShowModal(show, message);
        }

        public static event Action OnRefreshList;

        public static void RefreshList() {
            if (OnRefreshList != null) OnRefreshList();
        }
    }
}
