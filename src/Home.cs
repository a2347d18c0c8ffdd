using UnityEngine;

/// <summary>
/// The rover's home. Its trigger refills oxygen; once marked as the next stop, the rover's arrival
/// closes the day's record.
/// </summary>
[RequireComponent(typeof(Collider))]
public class Home : MonoBehaviour
{
    [SerializeField] private DataCenter _dataCenter;
    [SerializeField] private GameObject _marker;

    private bool _isActiveHome;

    private void Awake()
    {
        if (_marker != null)
            _marker.SetActive(false);
    }

    public void SetActiveHome()
    {
        _isActiveHome = true;
        if (_marker != null)
            _marker.SetActive(true);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!_isActiveHome || !other.TryGetComponent(out RoverDeliverySystem _))
            return;

        _isActiveHome = false;
        if (_marker != null)
            _marker.SetActive(false);
        // DeliveryCenter's queue waits for the NextDayStarted this raises after a home step.
        _dataCenter.CloseCurrentRecord();
    }
}
