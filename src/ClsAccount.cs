/*
 * Holds an account's base coin and the credentials its exchange login is signed with.
 */
namespace fenteTo
{
    public class ClsAccount
    {
        public string BaseCoin { get; set; }
        public string ApiKey { get; set; }
        public string SecretKey { get; set; }
        public string Passphrase { get; set; }
    }
}
