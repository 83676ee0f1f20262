/*
 * Runs on a Cron(60) schedule and, when SyncService.CanSync allows it, uses one Service to sync
 * roles, users, proofs and then role members, in that order.
 */
using Apewer;
using One.MesGroup.GalvevexCloud;
using One.MesGroup.Poly;

namespace One.MesGroup.Cron.GalvevexCloud
{
    [Cron(60)]
    public class AccountSync
    {
        public AccountSync()
        {
            if (!SyncService.CanSync)
                return;

            using (var service = new Service())
            {
                var sync = new SyncService(service);
                sync.SyncRoles();
                sync.SyncUsers();
                sync.SyncProofs();
                sync.SyncRoleMembers();
            }
        }
    }
}
