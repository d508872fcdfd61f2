// Main must stay 0: CampaignMenu compares its state with Main before ever assigning it.
public enum CampaignMenuState
{
    Main,
    Aerolab,
    Loadout
}
