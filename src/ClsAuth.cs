/*
 * Keeps the packer and server ids, which only SetIds assigns, and points Google credential lookup
 * at galroza-server.json resolved against the current working directory.
 */
using System;
using System.IO;

namespace fenteTo
{
    public class ClsAuth
    {
        public string packerId { get; private set; }
        public string serverId { get; private set; }

        internal void GoogleCredential()
        {
            // Google clients built later read the key file that GetProjectId read.
            Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", Path.GetFullPath("galroza-server.json"));
        }

        internal void SetIds(string packerId, string serverId)
        {
            this.packerId = packerId;
            this.serverId = serverId;
        }
    }
}
