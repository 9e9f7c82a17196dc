/*
 * Builds acceleration-related analytics events: GameAccEvent for an acceleration action, plus the
 * nested GameStartEvent, GameInsatll2 and GameInstall for game launch and install. Each
 * constructor sets opevent, serializes an anonymous object to compact JSON in vo_params and stores
 * local_time_ms. GameAccEvent combines state from BIGameAcc with list-position data from
 * BIGameAccImportInfo. AccStautsConverter turns the status string into a display label.
 */
using accelerlib.NetService.Model;
using accelerlib.OpLog.Model;
using Newtonsoft.Json;

namespace accelerlib.OpLog
{
    public class GameAccEvent : VoEvent
    {
        public GameAccEvent(BIGameAcc info, BIGameAccImportInfo accImportInfo) : base()
        { 
            opevent = "game_acc";
            // Several keys share one source: info.name fills game_name and acc_game_name, info.ip
            // fills node_ip and acc_ip, and info.area fills node_position and acc_area.
            // info.status is sent raw as node_ip_type and converted as handle_account.
            vo_params = SerializationHelper.GetSerialization(new
            {
                game_id = info.id,//游戏id
                game_name = info.name,//游戏名字
                node_ip = info.ip,//ip地址
                node_ip_type = info.status,//加速节点类型
                node_position = info.area,//加速节点地区
                real_node_area = info.real_area,//真实地区
                acc_game_name = info.name,//加速游戏名称
                acc_ip = info.ip,//加速ip
                acc_area = info.area,//加速地区	
                is_succeed = info.is_succeed,//是否成功
                failure_reason = info.failure_reason,//失败原因
                handle_duration = info.handle_duration,//加速处理时长 
                speed_duration = info.speed_duration,//加速持续时长 
                expose_row = accImportInfo.expose_row,//	列表排序
                expose_column = accImportInfo.expose_column,//列表列数
                action_type = accImportInfo.action_type,//	点击方式
                expose_site = accImportInfo.expose_site,// 内容位置
                handle_account = AccStautsConverter(info.status),
                current_page = accImportInfo?.current_page.GetDescription(),
                business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(info.bIGame, info.bINode),
            }, Formatting.None);

            local_time_ms = TimeHelper.GetLocalTimestamp().ToString();

        }

        /// <summary>
        /// Maps the status string to a label. starting, started and stop each have their own label,
        /// and any other value, including null, gets the default. For example, "started" gives "开启"
        /// and "running" gives "加速中".
        /// </summary>
        private string AccStautsConverter(string status)
        {
            switch (status)
            {
                case "starting":
                    return "准备中";
                case "started":
                    return "开启";
                case "stop":
                    return "停止";
                default:
                    return "加速中";
            }
          
        }

        public class GameStartEvent : VoEvent
        {
            public GameStartEvent(BIGameStart gameStart, BIGameAccImportInfo accImportInfo) : base()
            {
                opevent = "game_start";
                var game_name = gameStart.game_name;
                var start_path = gameStart.start_path;
                // start_type and start_situation are sent as enum descriptions, and the three
                // booleans as "是" or "否".
                var start_type = gameStart.start_type.GetDescription();
                var is_local_path = gameStart.is_local_path ? "是" : "否";
                var is_default_path = gameStart.is_default_path ? "是" : "否";
                var is_local_install = gameStart.is_local_install ? "是" : "否";
                var start_situation = gameStart.start_situation.GetDescription();

                // List position and click type come from accImportInfo and are sent unchanged.
                var expose_row = accImportInfo.expose_row;
                var expose_column = accImportInfo.expose_column;
                var action_type = accImportInfo.action_type;
                var expose_site = accImportInfo.expose_site;
                // node_ip joins IP and Port with a colon. When current_node is null, both parts
                // interpolate as empty, so the value is ":" and node_area is null.
                vo_params = SerializationHelper.GetSerialization(new
                {
                    game_name,//游戏名称
                    start_path,//启动路径
                    start_type,//启动方式
                    is_local_path,//是否为非D、F盘
                    is_default_path,//是否为默认路径
                    is_local_install,//是否存在本地依赖服务，或是程序
                    start_situation,//启动情况

                    expose_row,//列表排序
                    expose_column,//列表列数
                    action_type,//点击方式
                    expose_site,//内容位置
                    node_ip = $"{gameStart.current_node?.IP}:{gameStart.current_node?.Port}",
                    node_area = gameStart.current_node?.Region,
                    current_page = accImportInfo?.current_page.GetDescription(),
                    business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(gameStart.bIGame, gameStart.bINode),

                }, Formatting.None);

                local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
            }
        }
        public class GameInsatll2 : VoEvent
        {
            /// <summary>
            /// Sends only the given url as a game_install_api2 event.
            /// </summary>
            public GameInsatll2(string url) : base()
            {
                opevent = "game_install_api2";
                vo_params = SerializationHelper.GetSerialization(new
                {
                    url
                }, Formatting.None);
                local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
            }
        }

        /// <summary>
        /// Install event. kit_duration defaults to 0 and result to true, so callers that omit them
        /// report a successful install with zero duration.
        /// </summary>
        public class GameInstall : VoEvent
        {
            public GameInstall(GameInfoBase gameInfo, BIContentExpose bIContentExpose, BIGameAcquisitionType game_acquisition,BIGameInstallStatus bIGameInstall= BIGameInstallStatus.None,long kit_duration = 0,bool result= true, string errormsg = "") : base()
            {
                opevent = "game_install";
                // Enum arguments are sent as descriptions, so the default BIGameInstallStatus.None
                // sends the description of None. operation_platform is fixed to PC, and the
                // business object id is built from a BIGame that holds only the game's ID.
                vo_params = SerializationHelper.GetSerialization(new
                {
                            install_situation = bIGameInstall.GetDescription(),//是否安装游戏
                            game_acquisition = game_acquisition.GetDescription(),//游戏获取方式
                            install_duration = kit_duration,//	安装时长
                            game_title = gameInfo.Name,//游戏名称
                            current_page =  bIContentExpose.current_page.GetDescription(),// 所在页面	首页；商店主页；我的游戏；游戏详情；野卡屏障指南；节点列表；VIP折扣专区；精选专题页
                            expose_row = bIContentExpose.expose_row,//展示位置行数
                            expose_column = bIContentExpose.expose_column,//展示位置列数
                            failure_reason = errormsg,//失败原因
                            is_succeed = result ? "是" : "否",//是否成功
                            operation_platform = "PC",//	操作平台
                            business_object_id = BIBusinessObjectHelper.Current.GetBusinessObjectStr(new BIGame {  ID = gameInfo?.ID })

                }, Formatting.None);


                local_time_ms = TimeHelper.GetLocalTimestamp().ToString();
            }
        }
    }
}
