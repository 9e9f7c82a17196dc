/*
 * Builds analytics events as VoEvent subclasses. Each constructor sets opevent to a fixed event
 * name, packs its inputs into an anonymous object serialized to compact JSON in vo_params, and
 * stores the local timestamp as a string in local_time_ms. The anonymous objects' property names
 * become the JSON keys, so renaming one changes what is sent. Flags are turned into the strings
 * "是" or "否", and enum values into their text through GetDescription. RetryEntity groups a list of
 * events with a user info object and compares users by Rid and IsAdult.
 */
using accelerlib.NetService.Model;
using accelerlib.OpLog.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace accelerlib.OpLog;

public class ClickEvent :VoEvent
{
    public ClickEvent(string button_name) : base()
    {
        opevent = "click_event";

        // Produces a one-key JSON object of the form {"button_name":"..."}, with no page or other
        // context attached.
        vo_params = SerializationHelper.GetSerialization(new { button_name }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class NodeStartChange : VoEvent
{
    public NodeStartChange(string game_id, string game_name, string node_ip, string node_area, string after_node_ip, string after_node_area, string button_name, bool is_succeed, string switch_failure_reason, bool isAccSwitch, bool enterFromPre) : base()
    {
        opevent = "node_start_change";
        // isAccSwitch and enterFromPre are sent under the keys is_current_acc and is_auto_change,
        // so these keys do not match the parameter names; the other values keep their own names.
        vo_params = SerializationHelper.GetSerialization(new
        {
            game_id,
            game_name,
            node_ip,
            node_area,
            after_node_ip,
            after_node_area,
            button_name,
            is_succeed = is_succeed ? "是" : "否",
            switch_failure_reason,
            is_current_acc = isAccSwitch ? "是" : "否",
            is_auto_change = enterFromPre ? "是" : "否"
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class GameFlowEvent : VoEvent
{

    public GameFlowEvent(string game_id, string game_name, string node_ip, string node_area, long total_traffic, long game_total_traffic, long download_total_traffic, long limit_total_traffic, long current_total_traffic, long current_game_traffic, long current_download_traffic, long current_limit_traffic, double time_interval, int current_total_rate, string download_delay, string game_delay, string real_area) : base()
    {
        opevent = "game_flow_event";

        // limit_total_traffic and current_limit_traffic are sent under the keys
        // limit1_total_traffic and current_limit1_traffic. The traffic counts go out as numbers
        // and the delays as the strings passed in.
        vo_params = SerializationHelper.GetSerialization(new
        {
            game_id,
            game_name,
            node_ip,
            node_area,
            total_traffic,
            game_total_traffic,
            download_total_traffic,
            limit1_total_traffic = limit_total_traffic,
            current_total_traffic,
            current_game_traffic,
            current_download_traffic,
            current_limit1_traffic = current_limit_traffic,
            time_interval,
            current_total_rate,
            download_delay,
            game_delay,
            real_area
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class GameBeat : VoEvent
{
    public GameBeat(BIGameAcc info, double time_interval) : base()
    {
        opevent = "game_beat";

        // Reads name, ip, area, real_area and currentProtocol from info, and sends time_interval
        // under the key expire_time; the key propotol is used as it stands. The business object id
        // is built from both the game and the node on info.
        vo_params = SerializationHelper.GetSerialization(new
        {
            acc_game_name = info.name,
            acc_ip = info.ip,
            acc_area = info.area,
            expire_time = time_interval,
            real_node_area = info.real_area,
            propotol = info.currentProtocol,
            business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(info.bIGame, info.bINode)
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class Research : VoEvent
{
    public Research(string keyword_search, bool is_succeed, bool is_research_none, string errmsg, string result_count) : base()
    {
        opevent = "research";

        // One keyword fills both search_keyword and keyword, and is_research_none fills both
        // is_result_none and is_no_result, so each pair always carries the same value. search_type
        // is a fixed label.
        vo_params = SerializationHelper.GetSerialization(new
        {
            search_keyword = keyword_search,
            keyword = keyword_search,
            is_succeed = is_succeed ? "是" : "否",
            is_result_none = is_research_none ? "是" : "否",
            search_type = "关键字搜索",
            is_no_result = is_research_none ? "是" : "否",
            failure_reason = errmsg,
            result_count
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class ContentExpose : VoEvent
{
    public ContentExpose(BIContentExpose info) : base()
    {
        opevent = "content_expose";

        // The business object id comes from a new BIGame that holds only info.id as a string, so
        // no node is passed. current_page is sent as its enum description.
        vo_params = SerializationHelper.GetSerialization(new
        {
            current_page = info.current_page.GetDescription(),
            expose_site = info.expose_site,
            expose_row = info.expose_row,
            expose_column = info.expose_column,
            content_type = info.content_type,
            content_link = info.content_link,
            game_name = info.game_name,
            is_acc = info.is_accelerating ? "是" : "否",
            business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(new BIGame
            {
                ID= info.id.ToString()
            })
        }, Formatting.None);
        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class ClickButtonEvent : VoEvent
{

    public ClickButtonEvent(BIButtonExposeInfo info) : base()
    {
        opevent = "click_button";
        var current_page = info.current_page.GetDescription();
        var button_name = info.button_name.GetDescription();
        // A dialog_name of BIShowWindowType.none becomes an empty string instead of the
        // description of none.
        var dialog_name = info.dialog_name == BIShowWindowType.none ? string.Empty : info.dialog_name.GetDescription();
        var button_function = info.button_function.GetDescription();
        // The null-conditional calls leave save_function null when info.save_function is null.
        // Otherwise Select is lazy, and the descriptions are produced when the serializer
        // enumerates the sequence.
        var save_function = info.save_function?.ToList()?.Select(x => x.GetDescription());
        vo_params = SerializationHelper.GetSerialization(new
        {
            current_page,
            button_name,
            dialog_name,
            button_function,
            save_function
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class ContentClickEvent : VoEvent
{
    public ContentClickEvent(BIContentClickExposeInfo info) : base()
    {
        opevent = "content_click";
        // Carries the same fields as ContentExpose, adds click_type as a description, and takes
        // the business object id from info.bIGame.
        vo_params = SerializationHelper.GetSerialization(new
        {
            current_page = info.current_page.GetDescription(),
            expose_site = info.expose_site,
            expose_row = info.expose_row,
            expose_column = info.expose_column,
            content_type = info.content_type,
            content_link = info.content_link,
            click_type = info.click_type.GetDescription(),
            game_name = info.game_name,
            business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(info.bIGame),
            is_acc = info.is_accelerating ? "是" : "否"
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}

public class DialogShowEvent : VoEvent
{
    public DialogShowEvent(BIDialogExposeInfo info) : base()
    {
        opevent = "dialog_show";
        // Only the page, the dialog name and the dialog type are sent, each as its enum
        // description.
        vo_params = SerializationHelper.GetSerialization(new
        {
            current_page = info.current_page.GetDescription(),
            dialog_name = info.dialog_name.GetDescription(),
            dialog_type = info.dialog_type.GetDescription(),
    }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}


public class PageViewEvent : VoEvent
{
    public PageViewEvent(BIExposeInfo info) : base()
    {
        opevent = "page_view";
        // front_page and enter_way record where the view came from. All three enum values are sent
        // as descriptions.
        vo_params = SerializationHelper.GetSerialization(new
        {
            current_page = info.current_page.GetDescription(),
            front_page = info.front_page.GetDescription(),
            enter_way = info.enter_way.GetDescription(),
            game_name = info.game_name,
            business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(info.bIGame)
        }, Formatting.None);

        local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
    }
}


/// <summary>
/// Pairs a batch of events with the user info they were recorded under. UserInfoEquals checks that
/// user info against another object.
/// </summary>
public class RetryEntity
{
    public OPUserInfo oPUserInfo { get; set; }
    public List<VoEvent> Events { get; set; }

    /// <summary>
    /// 判断是否相等
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public bool UserInfoEquals(object obj)
    {
        //都为空
        if (this.oPUserInfo == null && obj == null)
            return true;

        //一方为空
        if (this.oPUserInfo == null && obj != null)
            return false;

        //一方为空
        if (this.oPUserInfo != null && obj == null)
            return false;

        //类型不相同
        if(obj.GetType() != typeof(OPUserInfo))
        {
            // The check is on the exact runtime type, so an object of a type derived from
            // OPUserInfo also returns false.
            return false;
        }

        OPUserInfo opObj = obj as OPUserInfo;
        // Only Rid and IsAdult are compared, and other OPUserInfo members do not affect the
        // result.
        return this.oPUserInfo.Rid == opObj?.Rid && this.oPUserInfo.IsAdult == opObj?.IsAdult;
    }
}
