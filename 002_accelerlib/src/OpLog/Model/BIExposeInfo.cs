namespace accelerlib.OpLog.Model;

/// <summary>
/// Where an analytics record was seen: the page, the page before it and how it was entered, the
/// game shown and its place in the list.
/// </summary>
public class BIExposeInfo
{
    public BIAppPage current_page { get; set; }
    public BIAppPage front_page { get; set; }
    public BIPageEnterWay enter_way { get; set; }
    public string game_name { get; set; }
    public BIGame bIGame { get; set; }
    public string expose_site { get; set; }
    public string expose_row { get; set; }
    public string expose_column { get; set; }
}

/// <summary>
/// A content item (a game card) shown in a list.
/// </summary>
public class BIContentExpose : BIExposeInfo
{
    public int id { get; set; }
    public string content_type { get; set; }
    public string content_link { get; set; }
    public bool is_accelerating { get; set; }
}

/// <summary>
/// A click on a content item.
/// </summary>
public class BIContentClickExposeInfo : BIContentExpose
{
    public BIClickType click_type { get; set; }
}

/// <summary>
/// A button click: the page, the window it is in, the button, what it does and the settings it
/// saves.
/// </summary>
public class BIButtonExposeInfo : BIExposeInfo
{
    public BIShowWindowType dialog_name { get; set; }
    public BIControlType button_name { get; set; }
    public BIControlFunType button_function { get; set; }
    public BIAppSettingConfigType[] save_function { get; set; }

    public BIButtonExposeInfo(BIAppPage current_page, BIShowWindowType dialog_name, BIControlType button_name, BIControlFunType button_function, params BIAppSettingConfigType[] save_function)
    {
        this.current_page = current_page;
        this.dialog_name = dialog_name;
        this.button_name = button_name;
        this.button_function = button_function;
        this.save_function = save_function;
    }
}

/// <summary>
/// A dialog shown on a page.
/// </summary>
public class BIDialogExposeInfo : BIExposeInfo
{
    public BIShowWindowType dialog_name { get; set; }
    public BIDialogType dialog_type { get; set; }

    public BIDialogExposeInfo(BIAppPage current_page, BIShowWindowType dialog_name, BIDialogType dialog_type)
    {
        this.current_page = current_page;
        this.dialog_name = dialog_name;
        this.dialog_type = dialog_type;
    }
}
