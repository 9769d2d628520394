/*
 * Reads a packer's configuration from Firestore. The server document fills Global.setting. The
 * packer document under that server fills Global.workGroup and Global.account and appends its
 * strategy names to the work group. Initialize must run first, because LoadPackerData uses the
 * database it creates.
 */
using Google.Cloud.Firestore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace fenteTo
{
    public class ClsFirestore
    {
        FirestoreDb db;

        internal void Initialize()
        {
            db = FirestoreDb.Create(Global.projectId);
        }

        internal async Task LoadPackerData(string packerId, string serverId)
        {
            var server = await db.Document($"servers/{serverId}").GetSnapshotAsync();
            if (server.Exists == false) throw new Exception($"Server {serverId} not found.");
            ClsUtil.LoadDocumentObject(Global.setting, server.ToDictionary());

            var packer = await db.Document($"servers/{serverId}/packers/{packerId}").GetSnapshotAsync();
            // A missing document throws. When it is the packer that is missing, the server's
            // fields have already been copied into Global.setting.
            if (packer.Exists == false) throw new Exception($"Packer {packerId} not found in server {serverId}.");
            ClsUtil.LoadDocumentObject(Global.workGroup, packer.ToDictionary());
            ClsUtil.LoadDocumentObject(Global.account, packer.GetValue<Dictionary<string, object>>("account"));
            Global.workGroup.AddRange(packer.GetValue<List<object>>("strategies").Cast<string>());
        }
    }
}
