/*
 * Opens a signed session on the exchange's private WebSocket and closes it. DoLogin connects,
 * sends one login request and reads one reply, and throws unless that reply confirms the login.
 * DoLogout closes the socket that DoLogin stored, if it is still open, so it only has work to do
 * after a login.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace fenteTo
{
    /// <summary>
    /// The packer's session on the exchange's private WebSocket.
    /// </summary>
    public class ClsAgent
    {
        ClientWebSocket ws;

        internal async Task DoLogin(ClsAccount account)
        {
            ws = new ClientWebSocket();
            await ws.ConnectAsync(new Uri(Global.setting.OkxUrl), CancellationToken.None);

            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
            // The sign is an HMAC-SHA256, keyed with the secret, over the Unix seconds followed by
            // GET and the verify path, sent in Base64. The same timestamp string goes into the
            // request, so both must come from this one reading of the clock.
            var hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes(account.SecretKey), Encoding.UTF8.GetBytes(timestamp + "GET" + "/users/self/verify"));
            var login = new { op = "login", args = new[] { new { apiKey = account.ApiKey, passphrase = account.Passphrase, timestamp, sign = Convert.ToBase64String(hash) } } };
            await ws.SendAsync(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(login)), WebSocketMessageType.Text, true, CancellationToken.None);

            var buffer = new byte[4096];
            var result = await ws.ReceiveAsync(buffer, CancellationToken.None);
            var reply = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
            // Any reply other than a login event with code 0 counts as refused, and the exception
            // carries the reply's code and message.
            if ((string)reply["event"] != "login" || (string)reply["code"] != "0")
                throw new Exception($"Login failed: {reply["code"]} {reply["msg"]}");
            Global.AddInfo($"Login {Global.setting.OkxUrl}");
        }

        internal async Task DoLogout()
        {
            if (ws != null && ws.State == WebSocketState.Open)
                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            Global.AddInfo("Logout");
        }
    }
}
