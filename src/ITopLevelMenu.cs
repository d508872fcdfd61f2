// The menu that owns the screen (GameSettings.currentMenu), e.g. TitleMenu or CampaignMenu.
public interface ITopLevelMenu
{
    bool CanPause();
}
