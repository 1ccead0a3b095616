/// <summary>
/// Two boosters; PlayerData stores each one's last use time under these keys.
/// </summary>
public enum BoosterType { Drill, Detonator }
