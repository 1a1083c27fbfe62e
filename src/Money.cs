/*
 * Holds the available cash as a MoneyValue. Additions use MoneyValue's + operator.
 */
using UnityEngine;
using GameData;

public class Money : MonoBehaviour, IMutableMoney 
{
	MoneyValue m_currentAvailableCash;

	public MoneyValue GetCurrentAvailableCash() { return m_currentAvailableCash; }
	public void SetCurrentAvailableCash(MoneyValue newValue) { m_currentAvailableCash = newValue; }
	public void AddMoneyToAvailableCash(MoneyValue money) 
	{ 
		m_currentAvailableCash += money;
	}
	/// <summary>
	/// Unity also calls a method named Reset in the editor when the component is added or reset,
	/// which zeroes the cash.
	/// </summary>
	public void Reset()
	{
		m_currentAvailableCash = MoneyValue.zero;
	}
}
