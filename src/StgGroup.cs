/*
 * A list of strategy names that also carries the coins they trade. Start checks those coins
 * through Global.AssertToken and logs them with the names. PreData turns the coins into the swap
 * symbols kept in Global.quoteSymbols.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace fenteTo
{
    /// <summary>
    /// The work group of a packer: the names of its strategies and the coins they trade.
    /// </summary>
    public class StgGroup : List<string>
    {
        public string 交易貨幣 { get; set; }
        public string 第二貨幣 { get; set; }
        public bool PremiumIndex { get; set; }
        public string 啟動時間 { get; set; }

        internal void Set啟動時間(string time)
        {
            啟動時間 = time;
        }

        internal void Start()
        {
            Global.AssertToken(交易貨幣);
            if (string.IsNullOrEmpty(第二貨幣) == false) Global.AssertToken(第二貨幣);
            Global.AddInfo($"Start {交易貨幣} {第二貨幣}: {string.Join(", ", this)}");
        }

        internal Task PreData()
        {
            // Empty coins are dropped and the order is kept. With 交易貨幣 BTC, no 第二貨幣 and base coin
            // USDT, the result is just BTC-USDT-SWAP.
            Global.quoteSymbols = new[] { 交易貨幣, 第二貨幣 }.Where(coin => string.IsNullOrEmpty(coin) == false)
                .Select(coin => $"{coin}-{Global.baseCoin}-SWAP").ToArray();
            Global.AddInfo("Quote " + string.Join(", ", Global.quoteSymbols));
            return Task.CompletedTask;
        }
    }
}
