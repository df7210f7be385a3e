/*
 * Decides when to show an advice popup. It listens for warehouse item changes and closed advice,
 * and stores the time of each. Every frame it checks whether more than 60 time units have passed
 * since advice was closed, more than 15 since the last item change, and whether the game is free
 * of friend visits, dungeons, the tutorial, windows and panels. If so, it asks the Adviser for the
 * next advice and shows it. Gameplay code calls TakeAdvice when the player acts on the current
 * advice, which restarts the timeout and hides the panel.
 */
using UnityEngine;

public class AdviceManager : MonoBehaviour
{
    private const int LAST_ADVICE_TIMEOUT = 60;
    private const int UPDATE_WAREHOUSE_TIMEOUT = 15;

    private Adviser _adviser;
    /// <summary>
    /// Starting at 0 means the timeout counts as already elapsed once the current time exceeds 60.
    /// </summary>
    private int _lastAdviceTime = 0;

    private int _updateWarehouseTime = 0;


    /// <summary>
    /// The advice last shown; TakeAdvice only acts when the action matches it.
    /// </summary>
    private Adviser.AdviceHolder _currentAdvice = null;

    /// <summary>
    /// Advice types tied to one building; for these, TakeAdvice also requires the building id to
    /// match.
    /// </summary>
    private System.Collections.Generic.List<Adviser.AdviceType> concreteBuildingAdvices = new System.Collections.Generic.List<Adviser.AdviceType>
    {
        Adviser.AdviceType.Finalize,
        Adviser.AdviceType.GetAnimal,
        Adviser.AdviceType.GetProduct,
        Adviser.AdviceType.UpdateWarehouse,
    };

    // Start order
    // Awake, OnEnable, Start
    // OnDisable, OnDestroy always
    void Awake()
    {
        RecreateAdvicer();
    }

    void Start()
    {
        EventManager.StartListening("EventManager.ItemCountChanged", UpdateWarehouseChange);
        EventManager.StartListening("EventManager.AdviceClosed", UpdateAdviceClosed);
    }

    void UpdateWarehouseChange()
    {
        _updateWarehouseTime = Helpers.GetCurrentTime();
    }

    void UpdateAdviceClosed()
    {
        _lastAdviceTime = Helpers.GetCurrentTime();
    }

    void Update()
    {
        // The comparison is strict: if advice was closed at 100, new advice can appear from 161
        // on.
        bool adviceByTimeout = _lastAdviceTime + LAST_ADVICE_TIMEOUT < Helpers.GetCurrentTime();
        bool adviceByWarehouseUpdate = _updateWarehouseTime + UPDATE_WAREHOUSE_TIMEOUT < Helpers.GetCurrentTime();

        if(adviceByTimeout)
        {
            if(adviceByWarehouseUpdate)
            {
                // CanShowAdvice is checked before GetAdvice, so the adviser's rotation only
                // advances when a popup can actually be shown.
                if(CanShowAdvice())
                {
                    Adviser.AdviceHolder newAdvice = _adviser.GetAdvice();
                    if(newAdvice != null)
                    {
                        GameManager.instance.GUI.ShowAdvicePanel(newAdvice);
                        _currentAdvice = newAdvice;
                    }
                }
            }
        }

    }

    bool CanShowAdvice()
    {
        return (GameManager.instance.atFriendsFarm == false)
            && (GameManager.instance.atDungeon == false)
            && (GameManager.instance.TutorialIsActive == false)
            && (GameManager.instance.GUI.AnyWindowIsVisible() == false)
            && (GameManager.instance.GUI.AnyPanelIsVisible() == false);
    }

    /// <summary>
    /// The Adviser keeps the gameState reference it was given, so it has to be rebuilt if that
    /// object is replaced.
    /// </summary>
    public void RecreateAdvicer()
    {
        _adviser = new Adviser(GameManager.instance.gameState, GameManager.instance);
    }

    public void TakeAdvice(Adviser.AdviceType adviceType, int buildingId = 0)
    {
        if(_currentAdvice == null)
        {
            return;
        }

        if(adviceType != _currentAdvice.adviceType)
        {
            return;
        }

        bool isConcreteBuildingAdvices = concreteBuildingAdvices.IndexOf(adviceType) != -1;
        // For advice without a concrete building, buildingId is not checked.
        if(isConcreteBuildingAdvices && _currentAdvice.adviceBuilding.userBuilding.id != buildingId)
        {
            return;
        }

        // Acting on the advice restarts the same timeout as closing it.
        _lastAdviceTime = Helpers.GetCurrentTime();
        GameManager.instance.GUI.HideAdvicePanel(false);
    }
}
