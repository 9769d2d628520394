namespace fenteTo
{
    public class ClsSetting
    {
        /// <summary>
        /// The exchange's private WebSocket address.
        /// </summary>
        public string OkxUrl { get; set; } = "wss://ws.okx.com:8443/ws/v5/private";
    }
}
