using System;

/// <summary>
/// Этот класс нужен для заданий . Принятие героем задания в городе 
/// </summary>
[System.Serializable]
public class UserHeroQuest : BaseIdClass
{
	public int hero_id;
	public int building_id;
	public int is_shown;
}
