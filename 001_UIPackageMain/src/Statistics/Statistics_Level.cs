/*
 * Plain record of one level's play: whether a card has been drawn, enter and exit times for the
 * construction and battle phases with their previous values, and a pass count; unset times stay
 * DateTime.MinValue.
 */
using System;
using CardSystem;
using UnityEngine;

namespace Statistics {
/// <summary>
/// 关卡内游玩统计
/// </summary>
public class Statistics_Level {

    public bool hasDrawnCard;
    public DateTime date_enterConstruction = DateTime.MinValue;
    public DateTime date_exitConstruction = DateTime.MinValue;
    public DateTime date_LastEnterConstruction = DateTime.MinValue;
    public DateTime date_LastExitConstruction = DateTime.MinValue;
    public DateTime date_enterBattle = DateTime.MinValue;
    public DateTime date_exitBattle = DateTime.MinValue;
    public DateTime date_LastEnterBattle = DateTime.MinValue;
    public DateTime date_LastExitBattle = DateTime.MinValue;
    public int count_Passed = 0;

}

}
