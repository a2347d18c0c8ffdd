/*
 * Tracks the player's balance and per-day delivery reports. Each delivery adds to both the balance
 * and the open report. Paying the quota deducts it and closes the report, which archives it,
 * starts a fresh one and raises NextDayStarted.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataCenter : MonoBehaviour
{
    DayReport _currentRecord;
    List<DayReport> _allRecord = new List<DayReport>();
    public int Balance { get; private set; }

    public event System.Action NextDayStarted;

    void Awake()
    {
        _currentRecord = new DayReport();
    }

    public void AddRecordDeliveredOrder(PostDeliveryInfo postDeliveryInfo)
    {
        RecordDelivery(
            postDeliveryInfo.Money,
            postDeliveryInfo.DeliveredItem.Count,
            postDeliveryInfo.UndeliveredItem.Count);
    }

    /// <summary>
    /// DeliveryCount grows by one per call regardless of the item counts.
    /// </summary>
    public void RecordDelivery(int money, int delivered, int undelivered)
    {
        Balance += money;
        _currentRecord.Money += money;
        _currentRecord.DeliveryCount++;
        _currentRecord.DeliveredItem += delivered;
        _currentRecord.UndeliveredItem += undelivered;
    }

    public void RestoreBalance(int money)
    {
        // Sets only the balance; the open report's totals are left as they are.
        Balance = money;
    }

    public bool TryPayQuota(int quota)
    {
        // An insufficient balance leaves both the balance and the report unchanged.
        if (Balance < quota)
            return false;

        Balance -= quota;
        CloseCurrentRecord();
        return true;
    }

    public void CloseCurrentRecord()
    {
        _allRecord.Add(_currentRecord);
        _currentRecord = new DayReport();
        Debug.Log("Next day started");
        NextDayStarted?.Invoke();
    }
}

public class DayReport
{
    public int Money;
    public int DeliveryCount;
    public int DeliveredItem;
    public int UndeliveredItem;
}
