/*
 * Drives one animal's look and movement from its UserAnimal data, and handles the player's clicks
 * and swipes on it. Each frame, Update reads the hungry and fat flags and switches among three
 * renderers, telling the tutorial engine about each change. In the normal state, SetNormalState
 * picks a random animation from normalStates. "go" walks the animal toward a random spot inside
 * fixed per-row x ranges, and any other animation plays once and then picks the next through the
 * Complete event. OnClick feeds a hungry animal or collects from a fat one on a matching swipe,
 * and opens the speed-up panel on a plain tap. While that panel shows this animal, walking is cut
 * short and "go" is avoided.
 */
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;

public class Animal : MonoBehaviour
{
    public const int NORMAL = 1;
    public const int HUNGRY = 2;
    public const int FAT = 3;

    public const string NORMAL_GO = "go";

    /// <summary>
    /// Caps the re-rolls in GetNextNormalType and GetNextPosition; after 50 tries the last roll is
    /// used even if it still fails the check.
    /// </summary>
    private const int maxStepAttempt = 50;

    /// <summary>
    /// Random.Range(0, normalStates.Count) indexes this list, so it needs at least one entry.
    /// </summary>
    public List<string> normalStates;
    /// <summary>
    /// Each allowed y row maps to the x interval (min, max) the animal may stand in on that row;
    /// for example, on row 0.2, x is drawn between -0.9 and 2.35.
    /// </summary>
    private Dictionary<float, Vector2> positionsRange = new Dictionary<float, Vector2>
    {
        {0.6f, new Vector2(-0.9f, 1.35f) },
        {0.4f, new Vector2(-0.7f, 1.85f) },
        {0.2f, new Vector2(-0.9f, 2.35f) },
        {0.0f, new Vector2(-1.2f, 2.35f) },
        {-0.2f, new Vector2(-1.5f, 1.9f) },
        {-0.4f, new Vector2(-1.85f, 1.5f) },
        {-0.6f, new Vector2(-1.45f, 1.0f) },
        {-0.8f, new Vector2(-1.1f, 0.7f) },
        {-1.0f, new Vector2(-0.5f, 0.4f) }
    };

    public MeshRenderer normal;
    public MeshRenderer hungry;
    public MeshRenderer fat;
    public AnimalBuilding building;
    
    public UserAnimal userAnimal;
    /// <summary>
    /// Because this starts as HUNGRY, a hungry animal never runs setState on its first frame, while
    /// any other animal switches on its first Update.
    /// </summary>
    public int currentState = HUNGRY;

    public float speed;
    public string normalType;
    private SkeletonAnimation normalAnimation;
    private Vector2 targetPosition;

    // Use this for initialization
    void Start ()
    {
        // Only the normal renderer's skeleton is cached, since only SetNormalState changes its
        // tracks and events.
        normalAnimation = normal.GetComponent<SkeletonAnimation>();
    }
	
	// Update is called once per frame
	void Update ()
	{
        // Hungry takes priority over fat, and fat over normal. Each branch runs only on a change,
        // so renderers and the tutorial are updated once per transition.
        if (userAnimal.isHungry && currentState != HUNGRY)
        {
            setState(HUNGRY);
            GameManager.instance.TutorialEngine.Process();
        }
	    else if (userAnimal.isFat && currentState != FAT)
	    {
	        setState(FAT);
            GameManager.instance.TutorialEngine.Process();
	    } 
	    else if (currentState != NORMAL && userAnimal.isFat == false && userAnimal.isHungry == false)
	    {
	        setState(NORMAL);
            GameManager.instance.TutorialEngine.Process();
        }


        if (isWalking)
        {
            // This is the distance allowed this frame; for example, speed 0.5 with a frame time of
            // 0.02 s moves at most 0.01 units.
            float maxDistanceDelta = speed * Time.deltaTime;


            Vector3 newPosition = Vector2.MoveTowards(transform.localPosition, targetPosition, maxDistanceDelta);

            // This writes z as 0, and UpdateAnimalDepth then restores the depth derived from the
            // new y.
            transform.localPosition = new Vector3(newPosition.x, newPosition.y);
            UpdateAnimalDepth();
            
            // When the speed-up panel shows this animal, the walk stops after one step. Otherwise
            // it stops on arrival, and either way a fresh normal animation is chosen.
            if (withSpeedUp || Helpers.Vector2Equal(transform.localPosition, targetPosition))
            {
                SetNormalState();
            }
        }
    }

    public void UpdateAnimalDepth()
    {
        // Depth follows the row: y -0.4 gives z 0.6, and y 0.6 gives z 1.6.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y,
            transform.localPosition.y + 1);
    }

    public void setState(int state)
	{
        // This is set before the switch because SetNormalState reads currentState to decide
        // whether the animal may walk.
        currentState = state;
		switch (state)
		{
		  case NORMAL :
		        normal.gameObject.SetActive(true);
		        hungry.gameObject.SetActive(false);
		        fat.gameObject.SetActive(false);
		        SetNormalState();
		    break;
            case HUNGRY :
                normal.gameObject.SetActive(false);
                hungry.gameObject.SetActive(true);
                fat.gameObject.SetActive(false);
		        // A random playback speed between 0.8 and 1.2 keeps animals in the same state from
		        // animating in step.
		        hungry.GetComponent<SkeletonAnimation>().timeScale = Random.Range(0.8f, 1.2f);
		    break;
            case FAT :
                normal.gameObject.SetActive(false);
                hungry.gameObject.SetActive(false);
                fat.gameObject.SetActive(true);
		        fat.GetComponent<SkeletonAnimation>().timeScale = Random.Range(0.8f, 1.2f);
		    break;
		}
	}

    private void SetNormalState()
    {
        normalType = GetNextNormalType();
        
        // Tracks are cleared and the Complete handler is removed before anything else. That way it
        // is never attached twice, and a walk isn't interrupted by a leftover completion.
        normalAnimation.state.SetEmptyAnimations(0);
        normalAnimation.state.ClearTracks();
        normalAnimation.state.Complete -= SetNormalStateDelegate;

        if (currentState == NORMAL && normalType == NORMAL_GO)
        {
            normalAnimation.state.SetAnimation(0, normalType, true);
            targetPosition = GetNextPosition();
            // The animal faces its target: x scale is 1 when the target lies to the left and -1
            // when it lies to the right.
            int scaleX = transform.localPosition.x > targetPosition.x ? 1 : -1;
            transform.localScale = new Vector2(scaleX, transform.localScale.y);
            UpdateAnimalDepth();
            
        }
        else
        {
            normalAnimation.state.SetAnimation(0, normalType, false);
            // Each completed one-shot animation calls SetNormalState again, which chains random
            // idle animations.
            normalAnimation.state.Complete += SetNormalStateDelegate;
        }
    }

    private void SetNormalStateDelegate(TrackEntry trackEntry)
    {
        SetNormalState();
    }

    private string GetNextNormalType()
    {
        // During speed-up, the code re-rolls up to 50 times to avoid "go". If "go" is the only
        // entry, it is still returned.
        if (!withSpeedUp)
        {
            return normalStates[Random.Range(0, normalStates.Count)];
        }

        var result = normalStates[Random.Range(0, normalStates.Count)];
        for (int i = 0; i < maxStepAttempt; i++)
        {
            if (result != NORMAL_GO)
            {
                break;
            }
            
            result = normalStates[Random.Range(0, normalStates.Count)];
        }

        return result;
    }

    private Vector2 GetNextPosition()
    {
        // Positions are re-rolled until the building reports no animal nearby. After 50 tries, the
        // last point is used even if it is occupied.
        var position = GeneratePostiton();
        for (int i = 0; i < maxStepAttempt; i++)
        {
            if (!building.HasAnimalNearPosition(position))
            {
                break;
            }

            position = GeneratePostiton();
        }
        return position;
    }

    private Vector2 GeneratePostiton()
    {
        // A random row key is chosen first, and then x is drawn within that row; for example, y
        // 0.0 gives an x between -1.2 and 2.35.
        var yRangeIndex = Random.Range(0, positionsRange.Keys.Count);
        var yPos = positionsRange.Keys.ToArray()[yRangeIndex];
        var range = positionsRange[yPos];
        var xPos = Random.Range(range.x, positionsRange[yPos].y);
        return new Vector2(xPos, yPos);
    }

    public void OnClick(bool fromSwype = false, string swypeType = "")
    {
        Debug.Log("On Animal Click");

        var animal = GameConfiguration.GetAnimal(userAnimal.animal_id);
        // A swipe only acts when its type matches the state: the animal's image when hungry, or
        // SwypeIconName when fat. Other swipes only play sound and log the click.
        if (fromSwype)
        {
            /* feed animal */
            if (userAnimal.isHungry && swypeType == animal.image)
            {
                List<ItemWithCount> feedCost = new List<ItemWithCount>()
                {
                    new ItemWithCount {item_id = animal.eat_item_id, item_count = animal.eat_item_count}
                };
                // Feeding, the cost icons and the panel refresh all run in the callback given to
                // TryToBuy rather than immediately.
                GameManager.instance.gameState.TryToBuy(feedCost, "Animal", animal.id.ToString(), 
                    delegate 
                    {
                        FeedAnimal();

                        DecreasingIcon.AnimateIcons(feedCost, transform);

                        if (GameManager.instance.GUI.IsPanelVisible("BottomItemsPanel"))
                            GameManager.instance.GUI.Panels["BottomItemsPanel"].GetComponent<BottomPanel>().
                                CheckAnimalsButtons();
                    }, true, false
                    );
            }
            else if (userAnimal.isFat && swypeType == animal.SwypeIconName)
            {
                /* collect result */
                List<AnimalRecipeResultConfiguration> resultList = GameConfiguration.GetAnimalResult(userAnimal.animal_id);
                GameManager.instance.gameState.TryToCollect(resultList, "Animal", 0,
                    delegate
                      {
                          FlyingIcon.AnimateIcons(resultList, transform);

                          userAnimal.start_time = 0;
                          userAnimal.finish_time = 0;

                          // The achievement key comes from animalAchievement, indexed by
                          // animal_id, and is increased by 1.
                          GameManager.instance.gameState.achievementCounter.IncrementAchievement(
                              AnimalConfiguration.animalAchievement[userAnimal.animal_id],
                              1);

                          GameManager.instance.TutorialEngine.Process();
                      }, true, false
                    );
            }
        }
        else
        {
            // open SpeedUp window
            Debug.Log("Animal speed up panel");
            GameManager.instance.GUI.ShowSpeedUpPanel(this);
            building.ProcessTouch(false, string.Empty, 0);
        }

        // This runs on every path, including swipes that matched neither case.
        SoundPlayer.instance.PlayAnimalSound(userAnimal.animal_id);
        AnalyticsProcessor.TrackAnimalClick(userAnimal.animal_id);
    }

    public bool isWalking
    {
        get
        {
            return currentState == NORMAL && normalType == NORMAL_GO;
        }
    }

    public bool withSpeedUp
    {
        get
        {
            // Both Update and GetNextNormalType read this every time, so opening or closing the
            // panel takes effect at once.
            return GameManager.instance.GUI.Panels["SpeedUpPanel"].active &&
                GameManager.instance.GUI.Panels["SpeedUpPanel"].GetComponent<Panel>().Animal == this;
        }
    }

    public void FeedAnimal()
    {
        AnimalConfiguration animal = GameConfiguration.GetAnimal(userAnimal.animal_id);

        int nowTime = Helpers.GetCurrentTime();
        userAnimal.start_time = nowTime;

        int time = animal.time;
        // An active subscription passes the base time through SpeedUpProduction. Without one, time
        // 600 at now 1000 gives a finish time of 1600.
        if (GameManager.instance.gameState.HasActiveSubscriptions())
            time = SubscriptionConfiguration.SpeedUpProduction(time);

        userAnimal.finish_time = nowTime + time;

        GameManager.instance.TutorialEngine.Process();
    }
}
