/*
 * Posts a game search by word with paging. When the reply has code 1 and carries data, it parses
 * the result into a JFGameListRs. The word and the paging values are fixed at construction. Parse
 * errors are logged and leave GamesRs null.
 */
using accelerlib.NetService.JFRespose;
using Newtonsoft.Json;
using RestSharp;
using Serilog;
using System;
using System.Reflection;
using accelerlib.OPRespose.Model;

namespace accelerlib.NetService
{
    public class JFNetGameSearch : OPNetBase
    {
        public string Word { get; private set; }
        /// <summary>
        /// The constructor overwrites the initial values 10 and 0. Its own defaults are page 0 and
        /// page size 100.
        /// </summary>
        public int PageSize { get; private set; } = 10;
        public int Page { get; private set; } = 0;
        public JFGameListRs GamesRs { get; private set; }

        protected override void ProcessData(OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<JFGameListRs>(res.Data.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, MethodBase.GetCurrentMethod().Name);
            }
        }

        public override object GetPostBody()
        {
            return new
            {
                Word = Word,
                Page = Page,
                PageSize = PageSize
            };
        }

        /// <summary>
        /// With no arguments this searches for an empty word on page 0, with 100 results per page.
        /// </summary>
        public JFNetGameSearch(string word = "", int page = 0, int pagesize = 100)
        {
            Page = page;
            PageSize = pagesize;
            Word = word;
            Method = Method.Post;
            Path = "/jifengpc/game/list/search";
        }
    }
}
