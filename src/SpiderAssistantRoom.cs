/// <summary>
/// Room where the spider assistant can be revealed. StartRoomCeiling uses the start room
/// anchor; any other value uses the main room anchor.
/// </summary>
public enum SpiderAssistantRoom
{
    StartRoomCeiling
}
