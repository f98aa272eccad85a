/*
 * Value-type record of one difficulty's win, loss, surrender and game counts, its unlock flags and
 * progress, and test HP readings.
 */
using Newtonsoft.Json;

namespace Statistics {
/// <summary>
/// 每一个难度的统计情况 (级别)
/// </summary>
public struct Statistics_PerDifficulty {
    public int count_win;
    public int count_lose;
    public int count_surrender; //投降次数
    public int count_game; //游戏场数

    public int levelNumberPassed; //通关了某个难度的多少关卡数？

    //能否解锁下一个难度？
    public bool unlock;
    public bool passUnlockLevel;
    public bool passLevel30;
    public decimal unlockProgress_Last;
    public decimal unlockProgress_Current;

    public decimal testHP_Enter;
    public decimal testHP_Exit;

    /// <summary>
    /// Enter minus exit HP, e.g. 100 and 65 give 35.
    /// </summary>
    public decimal testDamage => testHP_Enter - testHP_Exit;
}

}
