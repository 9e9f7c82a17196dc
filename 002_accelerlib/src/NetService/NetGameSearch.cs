/*
 * Searches games by keyword with paging through a POST to the search path. The constructor sets
 * the word, page and page size, GetPostBody sends all three together, and ProcessData turns a
 * reply with code 1 and data into GamesRs, logging deserialization errors under the method name.
 */
using System;
using System.Reflection;
using Serilog;

using accelerlib.NetService.OPRespose;

namespace accelerlib.NetService
{
    public class NetGameSearch : OPNetBase
    {
        public string Word { get; private set; }
        public int PageSize { get; private set; } = 10;
        public int Page { get; private set; } = 0;
        public OPGameListRs? GamesRs { get; private set; }
        protected override void ProcessData(accelerlib.OPRespose.Model.OPNetResposeBase res)
        {
            try
            {
                if (res.Data != null && res.Code == 1)
                {
                    GamesRs = SerializationHelper.ScriptDeserialize<OPGameListRs>(res.Data.ToString());
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Logger.Error(e, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        public override object GetPostBody()
        {
            return new OPGameSearchBody(Word, Page, PageSize);
        }
        /// <summary>
        /// The pagesize argument always replaces the property initializer of 10, and its own
        /// default is 100, so a call without it asks for 100 per page.
        /// </summary>
        public NetGameSearch(string word = "", int page = 0, int pagesize = 100) : base()
        {
            Page = page;
            PageSize = pagesize;
            Word = word;
            Method = RestSharp.Method.Post;
            Path = "/pcapi/game/list/search";
        }
    }
}
