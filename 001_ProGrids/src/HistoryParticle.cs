/// <summary>
/// Has no members of its own here; only EvreNix's.
/// </summary>
public class HistoryParticle : EvreNix {
}
