/*
 * Runs a tutorial dialog panel that shows a list of phrases one at a time, each as a speech bubble
 * on the left or right side, with an optional hero figure in each side's slot. Either Init
 * overload resets the panel and starts the ProcessDialog coroutine, which reveals the speaker's
 * hero slot and then calls showPhrase to add the bubble. Each later call to Close shows the next
 * phrase, or, once all phrases are shown, runs Hide, which fades the panel out and calls the
 * stored callback. The _dialogsInited, _isHiding and _canShowNextPhrase flags make Close ignore
 * calls that arrive too early, during hiding, or while a phrase is still being prepared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class DialogPanel : MonoBehaviour
{
    /// <summary>
    /// Parent objects under which the spawned hero instances are placed; activating a slot is what
    /// makes its hero appear on screen.
    /// </summary>
    private GameObject _leftHeroSlot;
    private GameObject _leftHero;
    
    private GameObject _rightHeroSlot;
    private GameObject _rightHero;
    
    /// <summary>
    /// Id each side's current hero was spawned with; the extended mode compares it with the next
    /// phrase's id to decide whether to swap heroes.
    /// </summary>
    private int _currentLeftHero;
    private int _currentRightHero;
    
    private GameObject _dialogContainer;
    
    /// <summary>
    /// Template bubbles, hidden in Awake and only ever cloned; showPhrase activates each clone.
    /// </summary>
    private GameObject _leftDialog;
    private GameObject _rightDialog;

    /// <summary>
    /// Shown bubbles, newest first: showPhrase inserts at index 0, so index 1 is the previous
    /// bubble and index 2 the one before it.
    /// </summary>
    private List<GameObject> _dialogObjects = new List<GameObject>();

    /// <summary>
    /// Key is the speaking side (1 left, 2 right; any other value uses the right bubble) and Value
    /// is the text. Exactly one of this and _phrasesExtended is non-null after an Init.
    /// </summary>
    private List<KeyValuePair<int, string>> _phrases;
    /// <summary>
    /// Outer Key.Key is the side (1 or 2), Key.Value is the hero id to show on that side, and Value
    /// is the text.
    /// </summary>
    private List<KeyValuePair<KeyValuePair<int, int>, string>> _phrasesExtended;
    
    /// <summary>
    /// Index of the next phrase to show; equals the count of phrases already shown.
    /// </summary>
    private int _currentPhrase = 0;
    private System.Action _callback;
    
    /// <summary>
    /// Stays false until the first ProcessDialog has waited out its initial delay, so Close does
    /// nothing during that time.
    /// </summary>
    private bool _dialogsInited;
    
    private bool _isHiding;

    /// <summary>
    /// Set true only when showPhrase finishes and cleared when Close starts the next phrase, so
    /// repeated Close calls cannot run two ProcessDialog coroutines at once.
    /// </summary>
    private bool _canShowNextPhrase;

    private void Awake()
    {
        _leftHeroSlot = transform.Find("HeroLeft").gameObject;
        _rightHeroSlot = transform.Find("HeroRight").gameObject;

        _dialogContainer = transform.Find("Dialog").gameObject;
        
        _leftDialog = transform.Find("Dialog/BubblePlaceLeft").gameObject;
        _leftDialog.SetActive(false);
        
        _rightDialog = transform.Find("Dialog/BubblePlaceRight").gameObject;
        _rightDialog.SetActive(false);
    }

    /// <summary>
    /// Starts a dialog with two fixed heroes; an id of 0 leaves that side without a hero. Earlier
    /// bubbles and heroes are destroyed first, so the panel can be reused.
    /// </summary>
    public void Init(int leftHeroId, int rightHeroId, List<KeyValuePair<int, string>> phrases, System.Action callback)
    {
        _currentPhrase = 0;
        _callback = callback;
        _phrases = phrases;
        _phrasesExtended = null;

        foreach (var dialog in _dialogObjects)
        {
            Destroy(dialog);
        }
        _dialogObjects = new List<GameObject>();

        if (_leftHero != null)
        {
            Destroy(_leftHero);
        }
        if (_rightHero != null)
        {
            Destroy(_rightHero);
        }

        // SpawnLeftHero leaves the slot inactive; ProcessDialog activates it when that side first
        // speaks.
        if (leftHeroId != 0)
        {
            SpawnLeftHero(leftHeroId);
        }

        if (rightHeroId != 0)
        {
            SpawnRightHero(rightHeroId);
        }
        
        transform.Find("CursorHand").gameObject.SetActive(false);
       
        _isHiding = false;
        
        _dialogsInited = false;
        _canShowNextPhrase = false;
        // The true argument adds a 0.5 second delay before the first phrase.
        StartCoroutine(ProcessDialog(true));
    }

    /// <summary>
    /// Starts a dialog whose heroes are chosen per phrase. Both slots are hidden here, and
    /// ProcessDialog spawns or swaps each side's hero as phrases require.
    /// </summary>
    public void Init(List<KeyValuePair<KeyValuePair<int, int>, string>> phrases, System.Action callback)
    {
        _currentPhrase = 0;
        _callback = callback;
        _phrasesExtended = phrases;
        _phrases = null;

        foreach (var dialog in _dialogObjects)
        {
            Destroy(dialog);
        }
        _dialogObjects = new List<GameObject>();

        if (_leftHero != null)
        {
            Destroy(_leftHero);
        }
        if (_rightHero != null)
        {
            Destroy(_rightHero);
        }

        _leftHeroSlot.SetActive(false);
        _rightHeroSlot.SetActive(false);
        
        transform.Find("CursorHand").gameObject.SetActive(false);
       
        _isHiding = false;
        
        _dialogsInited = false;
        _canShowNextPhrase = false;
        StartCoroutine(ProcessDialog(true));
    }

    /// <summary>
    /// Advances the dialog. Example with three phrases: the first phrase appears on its own, Close
    /// calls 1 and 2 show phrases two and three, and Close call 3 finds _currentPhrase == 3 and
    /// starts Hide.
    /// </summary>
    public void Close()
    {
        if (!_dialogsInited)
        {
            return;
        }

        if (_isHiding)
        {
            return;
        }

        if ((_phrases != null && _currentPhrase >= _phrases.Count) ||
            (_phrasesExtended != null && _currentPhrase >= _phrasesExtended.Count))
        {
            _isHiding = true;
            // Started by name, unlike ProcessDialog; _isHiding keeps further Close calls from
            // starting a second Hide.
            StartCoroutine("Hide");
        }
        else if (_canShowNextPhrase)
        {
            _canShowNextPhrase = false;
            StartCoroutine(ProcessDialog());
        }
    }

    /// <summary>
    /// Plays both slots' close animations and fades the newest two bubbles to transparent over 0.1
    /// seconds. It then waits 0.15 seconds so the fade can finish before the panel is deactivated.
    /// After that it notifies the GUI, calls the callback, and asks the tutorial engine to
    /// continue, in that order.
    /// </summary>
    private IEnumerator Hide()
    {
        transform.Find("CursorHand").gameObject.SetActive(false);
        
        _leftHeroSlot.GetComponent<Animator>().Play("DialogHeroLeftClose");
        _rightHeroSlot.GetComponent<Animator>().Play("DialogHeroRightClose");

        var bubbleText = _dialogObjects[0].transform.Find("Bubble/Text").GetComponent<Text>();
        var bubbleArrow = _dialogObjects[0].transform.Find("Bubble/BubbleArrow").GetComponent<Image>();
        var bubble = _dialogObjects[0].transform.Find("Bubble").GetComponent<Image>();
        
        bubbleText.DOColor(new Color(bubbleText.color.r, bubbleText.color.g, bubbleText.color.b, 0f), 0.1f);
        bubbleArrow.DOColor(new Color(bubbleArrow.color.r, bubbleArrow.color.g, bubbleArrow.color.b, 0f), 0.1f);
        bubble.DOColor(new Color(bubble.color.r, bubble.color.g, bubble.color.b, 0f), 0.1f);
        
        if (_dialogObjects.Count > 1)
        {
            bubbleText = _dialogObjects[1].transform.Find("Bubble/Text").GetComponent<Text>();
            bubbleArrow = _dialogObjects[1].transform.Find("Bubble/BubbleArrow").GetComponent<Image>();
            bubble = _dialogObjects[1].transform.Find("Bubble").GetComponent<Image>();
        
            bubbleText.DOColor(new Color(bubbleText.color.r, bubbleText.color.g, bubbleText.color.b, 0f), 0.1f);
            bubbleArrow.DOColor(new Color(bubbleArrow.color.r, bubbleArrow.color.g, bubbleArrow.color.b, 0f), 0.1f);
            bubble.DOColor(new Color(bubble.color.r, bubble.color.g, bubble.color.b, 0f), 0.1f);
        }

        yield return new WaitForSeconds(0.15f);
        
        gameObject.SetActive(false);
        GameManager.instance.GUI.OnHideTutorialPanel();
        _callback();
        GameManager.instance.TutorialEngine.Process();
    }

    /// <summary>
    /// Picks a prefab by id: -1 gives HeroGirl, -100 or 100 gives HeroNeighbour, and any other id
    /// loads Heroes/Hero plus the number (for example, 3 loads Heroes/Hero3).
    /// </summary>
    private void SpawnLeftHero(int heroId)
    {
        if (heroId == -1)
        {
            _leftHero = Instantiate(Resources.Load("Heroes/HeroGirl") as GameObject);
        }
        else if (heroId == -100 || heroId == 100)
        {
            _leftHero = Instantiate(Resources.Load("Heroes/HeroNeighbour") as GameObject);
        }
        else
        {
            _leftHero = Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
        }

        // Passing false keeps the prefab's local position, rotation and scale, so the hero sits
        // where the prefab places it relative to the slot.
        _leftHero.transform.SetParent(_leftHeroSlot.transform, false); 

        _leftHero.SetActive(true);
        // The slot is left hidden; callers activate it when the hero should appear.
        _leftHeroSlot.SetActive(false);

        _currentLeftHero = heroId;
    }

    private void SpawnRightHero(int heroId)
    {
        if (heroId == -1)
        {
            _rightHero = Instantiate(Resources.Load("Heroes/HeroGirl") as GameObject);
        }
        else if (heroId == -100 || heroId == 100)
        {
            _rightHero = Instantiate(Resources.Load("Heroes/HeroNeighbour") as GameObject);
        }
        else
        {
            _rightHero = Instantiate(Resources.Load("Heroes/Hero" + heroId) as GameObject);
        }
        
        _rightHero.transform.SetParent(_rightHeroSlot.transform, false);

        _rightHero.SetActive(true);
        _rightHeroSlot.SetActive(false);

        // Mirrors the right hero horizontally so it faces the left side. This sets x to -1 rather
        // than negating it, so the prefab's own x scale is replaced.
        Vector3 s = _rightHero.transform.localScale;
        s.x = -1;
        _rightHero.transform.localScale = s;

        _currentRightHero = heroId;
    }

    /// <summary>
    /// Prepares the speaker for the phrase at _currentPhrase and then shows it. Each branch, for
    /// simple and extended phrases, first checks that phrases remain. If the speaker's slot was
    /// just activated, the coroutine waits 0.15 seconds before the bubble appears.
    /// </summary>
    private IEnumerator ProcessDialog(bool initial = false)
    {

        if (!gameObject.activeSelf)
        {
            yield break;
        }

        if (initial)
        {
            yield return new WaitForSeconds(0.5f);
        }

        // Set after the initial delay, so Close has no effect during the first 0.5 seconds.
        _dialogsInited = true;

        if (!gameObject.activeSelf)
        {
            yield break;
        }

        if (_phrases != null && _currentPhrase < _phrases.Count)
        {

            var waitForHero = false;
            // In simple mode the heroes are already spawned, so a slot only needs activating the
            // first time its side speaks; later phrases from the same side skip straight to the
            // bubble.
            if (_phrases[_currentPhrase].Key == 1 && !_leftHeroSlot.activeSelf)
            {
                _leftHeroSlot.SetActive(true);
                waitForHero = true;
            }
            else if (_phrases[_currentPhrase].Key == 2 && !_rightHeroSlot.activeSelf)
            {
                _rightHeroSlot.SetActive(true);
                waitForHero = true;
            }

            if (waitForHero)
            {
                yield return new WaitForSeconds(0.15f);
            }
        
            if (gameObject.activeSelf)
            {   
                if (_currentPhrase < _phrases.Count) 
                {
                    showPhrase(_currentPhrase);
                }
            }
        }
        else if (_phrasesExtended != null && _currentPhrase < _phrasesExtended.Count)
        {
            var waitForHero = false;
            // In extended mode a hidden slot gets a freshly spawned hero. An active slot whose
            // hero id differs from the phrase's id plays its close animation, waits 0.2 seconds,
            // and then has its hero destroyed and replaced. The slot is deactivated and
            // reactivated around that swap, which restarts its Animator from its default state.
            if (_phrasesExtended[_currentPhrase].Key.Key == 1)
            {
                if (!_leftHeroSlot.activeSelf)
                {
                    waitForHero = true;
                    SpawnLeftHero(_phrasesExtended[_currentPhrase].Key.Value);
                    _leftHeroSlot.SetActive(true);
                }
                else if (_phrasesExtended[_currentPhrase].Key.Value != _currentLeftHero)
                {
                    waitForHero = true;
                    _leftHeroSlot.GetComponent<Animator>().Play("DialogHeroLeftClose");
                    yield return new WaitForSeconds(0.2f);
                    Destroy(_leftHero);
                    
                    SpawnLeftHero(_phrasesExtended[_currentPhrase].Key.Value);
                    _leftHeroSlot.SetActive(true);
                }
            }
            else if (_phrasesExtended[_currentPhrase].Key.Key == 2)
            {
                if (!_rightHeroSlot.activeSelf)
                {
                    waitForHero = true;
                    SpawnRightHero(_phrasesExtended[_currentPhrase].Key.Value);
                    _rightHeroSlot.SetActive(true);
                }
                else if (_phrasesExtended[_currentPhrase].Key.Value != _currentRightHero)
                {
                    waitForHero = true;
                    _rightHeroSlot.GetComponent<Animator>().Play("DialogHeroRightClose");
                    yield return new WaitForSeconds(0.2f);
                    Destroy(_rightHero);

                    SpawnRightHero(_phrasesExtended[_currentPhrase].Key.Value);
                    _rightHeroSlot.SetActive(true);
                }
            }

            if (waitForHero)
            {
                yield return new WaitForSeconds(0.15f);
            }
        
            if (gameObject.activeSelf)
            {   
                if (_currentPhrase < _phrasesExtended.Count) 
                {
                    showPhrase(_currentPhrase);
                }
            }
        }
    }

    /// <summary>
    /// Creates and animates the bubble for one phrase, dims older bubbles, and then allows the next
    /// Close. The early returns ignore an out-of-range index. The slot checks repeat
    /// ProcessDialog's, so the speaker's slot is active even if it was not activated there.
    /// </summary>
    private void showPhrase(int phraseNumber)
    {
        if (_phrases != null && phraseNumber >= _phrases.Count)
        {
            return;
        }
        if (_phrasesExtended != null && phraseNumber >= _phrasesExtended.Count)
        {
            return;
        }
        
        if (_phrases != null && _phrases[_currentPhrase].Key == 1 && !_leftHeroSlot.activeSelf)
        {
            _leftHeroSlot.SetActive(true);
        }
        else if (_phrasesExtended != null && _phrasesExtended[_currentPhrase].Key.Key == 1 && !_leftHeroSlot.activeSelf)
        {
            _leftHeroSlot.SetActive(true);
        }
        else if (_phrases != null && _phrases[_currentPhrase].Key == 2 && !_rightHeroSlot.activeSelf)
        {
            _rightHeroSlot.SetActive(true);
        }
        else if (_phrasesExtended != null && _phrasesExtended[_currentPhrase].Key.Key == 2 && !_rightHeroSlot.activeSelf)
        {
            _rightHeroSlot.SetActive(true);
        }
        
        GameObject dialogObject;
        if ((_phrases != null && _phrases[phraseNumber].Key == 1) ||
            (_phrasesExtended != null && _phrasesExtended[phraseNumber].Key.Key == 1))
        {
            dialogObject = Instantiate(_leftDialog, _dialogContainer.transform);
        }
        else
        {
            dialogObject = Instantiate(_rightDialog, _dialogContainer.transform);
        }
        
        dialogObject.SetActive(true);

        if (_phrases != null)
        {
            dialogObject.transform.Find("Bubble/Text").GetComponent<Text>().text = _phrases[phraseNumber].Value;    
        }
        else
        {
            dialogObject.transform.Find("Bubble/Text").GetComponent<Text>().text = _phrasesExtended[phraseNumber].Value;
        }
        
        // Heights start at zero and the first child's scale at zero, so the bubble grows from
        // nothing. The first child's Animator is disabled so it does not override the DOScale
        // tween.
        dialogObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
        
        dialogObject.transform.GetChild(0).GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);

        dialogObject.transform.GetChild(0).GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        
        dialogObject.transform.GetChild(0).GetComponent<Animator>().enabled = false;
        
        // Rebuilding the layout on every tween update, from the text outward to the container,
        // keeps bubble sizes and stacking correct while the scale changes. The same rebuild runs
        // right away and again after the older bubbles are changed.
        dialogObject.transform.GetChild(0).DOScale(new Vector3(1, 1, 1), 0.3f).OnUpdate(() =>
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform.Find("Bubble/Text").transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform.Find("Bubble").transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform as RectTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogContainer.transform as RectTransform);
        });
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform.Find("Bubble/Text").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform.Find("Bubble").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogContainer.transform as RectTransform);
        
        _dialogObjects.Insert(0, dialogObject);
        
        // The previous bubble fades to 70% alpha and loses its arrow, and the one before it fades
        // to fully transparent. For example, after phrase 3 the list is [3, 2, 1]: bubble 3 is
        // opaque, 2 is dimmed, and 1 is invisible. Older bubbles are not touched again.
        if (_dialogObjects.Count > 1)
        {
            var bubbleText = _dialogObjects[1].transform.Find("Bubble/Text").GetComponent<Text>();
            var bubbleArrow = _dialogObjects[1].transform.Find("Bubble/BubbleArrow").GetComponent<Image>();
            var bubble = _dialogObjects[1].transform.Find("Bubble").GetComponent<Image>();
        
            bubbleText.DOColor(new Color(bubbleText.color.r, bubbleText.color.g, bubbleText.color.b, 0.7f), 0.3f);
            bubbleArrow.DOColor(new Color(bubbleArrow.color.r, bubbleArrow.color.g, bubbleArrow.color.b, 0), 0.3f);
            bubble.DOColor(new Color(bubble.color.r, bubble.color.g, bubble.color.b, 0.7f), 0.3f);
        }
        
        if (_dialogObjects.Count > 2)
        {
            var bubbleText = _dialogObjects[2].transform.Find("Bubble/Text").GetComponent<Text>();
            var bubble = _dialogObjects[2].transform.Find("Bubble").GetComponent<Image>();
        
            bubbleText.DOColor(new Color(bubbleText.color.r, bubbleText.color.g, bubbleText.color.b, 0), 0.3f);
            bubble.DOColor(new Color(bubble.color.r, bubble.color.g, bubble.color.b, 0), 0.3f);
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform.Find("Bubble/Text").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform.Find("Bubble").transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(dialogObject.transform as RectTransform);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogContainer.transform as RectTransform);

        // Setting this from phraseNumber, not incrementing it, means a repeated call for the same
        // index does not skip a phrase.
        _currentPhrase = phraseNumber + 1;
        
        transform.Find("CursorHand").gameObject.SetActive(false);
        
        // Both calls use the name because StopCoroutine by string only stops coroutines started by
        // string. This cancels the previous phrase's pending hint so that each phrase gets a full
        // 4-second wait.
        StopCoroutine("showHand");
        StartCoroutine("showHand");

        _canShowNextPhrase = true;
    }

    /// <summary>
    /// After 4 seconds without a restart, shows the tapping hand hint. The hand is hidden again
    /// when the next phrase appears or when the panel hides.
    /// </summary>
    private IEnumerator showHand()
    {
        if (!gameObject.activeSelf)
        {
            yield break;
        }
            
        yield return new WaitForSeconds(4);
        
        if (gameObject.activeSelf)
        {
            transform.Find("CursorHand").gameObject.SetActive(true);
            transform.Find("CursorHand").GetComponent<Animator>().Play("CursorHand_tap-tap-tap");
        }
    }
}
