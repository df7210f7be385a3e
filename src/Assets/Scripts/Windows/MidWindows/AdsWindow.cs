/*
 * A window for rewarded video ads with three states: play, prize and no video. Init and
 * CheckAdsForVideos switch between play and no video depending on whether a video can be played.
 * Play runs the video with ShowReward as its callback. ShowReward picks a reward group from the
 * ads conditions, draws a weighted random reward and switches to the prize state. TakeReward
 * grants the item, animates the icon, notifies AdsHelpers and checks again for videos. Closing the
 * window lets the ads chest re-check whether it should fly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class AdsWindow : Window
{
    private GameObject _statePlay;
    private GameObject _statePrize;
    private GameObject _stateNoVideo;

    /// <summary>
    /// Set by ShowReward and read by TakeReward, so a reward has to be drawn before it can be
    /// taken.
    /// </summary>
    private ItemWithCount _reward;

    void Awake()
    {
        _statePlay = transform.Find("StatePlay").gameObject;
        _statePrize = transform.Find("StatePrize").gameObject;
        _stateNoVideo = transform.Find("StateNoVideos").gameObject;
    }

    public override void Init(System.Object payload, System.Action callback)
    {
        base.Init(payload, callback);

        CheckAdsForVideos();
    }

    public void CheckAdsForVideos()
    {
        if (AdsHelpers.HasVideoToPlay())
        {
            _statePlay.SetActive(true);
            _statePrize.SetActive(false);
            _stateNoVideo.SetActive(false);
        }
        else
        {
            _statePlay.SetActive(false);
            _statePrize.SetActive(false);
            _stateNoVideo.SetActive(true);
        }
    }

    public void ShowReward()
    {
        List<AdsConditionsConfiguration> adsConditions = GameConfiguration.adsConditions.list
            .Where(condition => {
                // payer -1 matches anyone, 1 only players with PaySum above 0, 0 only players with
                // PaySum equal to 0. ltv -1 matches anyone, otherwise it needs ltv > 0 and PaySum
                // >= ltv. diamonds -1 matches anyone, otherwise it is a minimum diamond count. An
                // empty country matches everyone, otherwise it must equal the system language
                // name.
                return (condition.payer == -1 || (condition.payer == 1 && GameManager.instance.gameState.PaySum > 0) || (condition.payer == 0 && GameManager.instance.gameState.PaySum == 0)) 
                    && (condition.ltv == -1 || (condition.ltv > 0 && GameManager.instance.gameState.PaySum >= condition.ltv))
                    && (condition.diamonds == -1 || GameManager.instance.gameState.getItemCount(ItemConfiguration.ITEM_DIAMONDS) >= condition.diamonds)
                    && (!string.IsNullOrEmpty(condition.country) ? condition.country.Equals(Application.systemLanguage.ToString()) : true);
            }).OrderByDescending(condition => condition.id)
            .ToList();
        // Among the matching conditions, the one with the highest id decides the group; if none
        // match, group 1 is used.
        int adsGroup = adsConditions.Count > 0 ? adsConditions[0].reward_group : 1;

        List<AdsRewardsConfiguration> adsRewards = GameConfiguration.adsRewards.list.Where(reward => reward.reward_group == adsGroup).ToList();
        Dictionary<int, float> rewardsWeights = new Dictionary<int, float>();
        for (var i = 0; i < adsRewards.Count; i++)
        {
            rewardsWeights.Add(adsRewards[i].id, adsRewards[i].weight);
        }
        // Draws a reward id with probability in proportion to its weight within the group.
        int randomId = Helpers.GetRandomByWeight(rewardsWeights);
        // The group must contain the drawn id; the item and count come from that entry.
        _reward = new ItemWithCount { 
            item_id = adsRewards.Where(reward => reward.id == randomId).ToList()[0].item_id, 
            item_count = adsRewards.Where(reward => reward.id == randomId).ToList()[0].item_count 
        };

        _statePrize.transform.Find("FlyingIcon").GetComponent<Image>().sprite = GameManager.instance.GetImage(GameConfiguration.GetItem(_reward.item_id).IconName);
        _statePrize.transform.Find("FlyingIcon/Text").GetComponent<Text>().text = "+" + _reward.item_count;

        _statePlay.SetActive(false);
        _statePrize.SetActive(true);
        _stateNoVideo.SetActive(false);
    }

    public void Play()
    {
        AdsHelpers.PlayVideo(ShowReward);
    }

    public void TakeReward()
    {
        GameState gameState = GameManager.instance.gameState;

        List<ItemWithCount> reward = new List<ItemWithCount>();
        reward.Add(_reward);
        gameState.AddItems(reward);

        reward = new List<ItemWithCount>();
        reward.Add(_reward);
        FlyingIcon.AnimateIcons(reward, _statePrize.transform.Find("FlyingIcon"));

        // Notifies AdsHelpers before the re-check, so the window reflects whether another video
        // can play.
        AdsHelpers.AfterReward();

        CheckAdsForVideos();
    }

    public override void closeWindow(bool immediately = false)
    {
        base.closeWindow(immediately);

        // After closing, the chest either starts flying or returns to its start position.
        AdsChest.CheckConditions();
    }
}
