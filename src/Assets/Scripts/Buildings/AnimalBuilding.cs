/*
 * Keeps the animals that belong to one building. It loads them from saved state when the building
 * is created, adds newly bought ones from the bottom panel, places each at a fixed local slot, and
 * registers their renderers with the building's DepthPositioner so they sort with it. Clicking the
 * building opens the buy panel and, unless a speed-up panel is already open, offers a speed-up for
 * the eating animal that finishes soonest. Helper queries filter the animals by the hungry, fat
 * and eating flags of their saved records.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class AnimalBuilding : Building {

    public List<Animal> animals;
    /// <summary>
    /// Local offsets inside animalContainer. addAnimal picks the entry whose index equals the
    /// number of animals already placed, so the first animal takes the first offset and the sixth
    /// takes the last.
    /// </summary>
    private static List<Vector2> positions = new List<Vector2> { new Vector2(0.9f, -0.4f), new Vector2(1.8f, 0.1f), new Vector2(0.9f, 0.5f),
                                                                  new Vector2(-0.9f, -0.4f), new Vector2(0.1f, -0.8f), new Vector2(-0.1f, 0.1f)};
    public GameObject animalContainer;

    public override void OnClick(bool fromSwype = false, string swypeType = "", int swypeItemId = 0) {
        base.OnClick(fromSwype, swypeType, swypeItemId);

        GameManager.instance.AdviceManager.TakeAdvice(Adviser.AdviceType.GetAnimal, userBuilding.id);

        GameManager.instance.GUI.ShowBottomPanelForCropsAndAnimals(this, string.Empty, delegate()
            {
            // The purchase only proceeds while below animalLimit. The animal type comes from the
            // building's sub_type, and the cost list is passed on so addAnimal can animate the
            // spent icons.
            if (animals.Count < animalLimit)
            {
                    List<AnimalCostConfiguration> cost = GameConfiguration.GetAnimalCost(AnimalConfiguration.buildingAnimal[userBuilding.configuration.sub_type], userBuilding.configuration.sub_type);
                    GameManager.instance.gameState.TryToBuy<AnimalCostConfiguration>(cost, "Animal", AnimalConfiguration.buildingAnimal[userBuilding.configuration.sub_type].ToString(), delegate()
                    {
                        addAnimal(null, cost);
                    }, true, false);
                AnalyticsProcessor.TrackAnimalBuy(AnimalConfiguration.buildingAnimal[userBuilding.configuration.sub_type], GameManager.instance.gameState.getUserAnimals(userBuilding.id).Count);
            }
        });

        if (!GameManager.instance.GUI.IsPanelVisible("SpeedUpPanel")) {
            List<Animal> eatingAnimals = GetEatingAnimals();
            if (eatingAnimals.Count > 0) {
                int time = Helpers.GetCurrentTime();
                // -1 marks that no animal has been measured yet. Example: at time 50 with finish
                // times 100 and 70, timeLeft becomes 50 and then 20, so the second animal is
                // shown.
                int timeLeft = -1;
                Animal closestAnimal = eatingAnimals[0];

                foreach (Animal eatingAnimal in eatingAnimals) {
                    if (timeLeft == -1 || eatingAnimal.userAnimal.finish_time - time < timeLeft) {
                        timeLeft = eatingAnimal.userAnimal.finish_time - time;
                        closestAnimal = eatingAnimal;
                    }
                }

                GameManager.instance.GUI.ShowSpeedUpPanel(closestAnimal);
            }
        }
    }

    /// <summary>
    /// userAnimal is null for a fresh purchase, in which case a new record is created and stored in
    /// animalsHolder; a saved record passed in from updateBuilding is reused. cost is given only
    /// for purchases and triggers the decreasing-icon animation.
    /// </summary>
    public void addAnimal(UserAnimal userAnimal = null, List<AnimalCostConfiguration> cost = null) {
        BuildingConfiguration buildingConfiguration = GameConfiguration.GetBuilding(userBuilding.building_id);
        AnimalConfiguration animalConfiguration = GameConfiguration.GetAnimal(AnimalConfiguration.buildingAnimal[buildingConfiguration.sub_type]);

        string animalImage = animalConfiguration.image;
        GameObject animal = Instantiate(GameManager.instance.animals[animalImage]);
        animal.transform.parent = animalContainer.transform;

        // Must run before animals.Add below, since the current count doubles as the slot index.
        animal.transform.localPosition = positions[animals.Count];

        if (userAnimal == null) {
            userAnimal = new UserAnimal(animalConfiguration, this);
            GameManager.instance.gameState.animalsHolder.add(userAnimal);
        }
        Animal animalController = animal.GetComponent<Animal>();
        animalController.setState(Animal.HUNGRY);
        animalController.userAnimal = userAnimal;
        animal.name = userAnimal.id + " " + animalConfiguration.image;
        animals.Add(animalController);
        animalController.building = this;

        // The three state renderers join the building's DepthPositioner so they move and sort with
        // it. updatePositions then recomputes depths for the enlarged set.
        DepthPositioner depthPositioner = GetComponent<DepthPositioner>();
        depthPositioner.innerRenderers.Add(animalController.normal);
        depthPositioner.innerRenderers.Add(animalController.fat);
        depthPositioner.innerRenderers.Add(animalController.hungry);
        depthPositioner.updatePositions();
        animalController.UpdateAnimalDepth();

        if (cost != null) {
          DecreasingIcon.AnimateIcons(cost, animal.transform);
        }
    }

    /// <summary>
    /// Capacity is read from the building configuration's specific_1 on every access rather than
    /// cached.
    /// </summary>
    public int animalLimit {
        get {
            BuildingConfiguration buildingConfiguration = GameConfiguration.GetBuilding(userBuilding.building_id);
            return buildingConfiguration.specific_1;
        }
    }

    public List<Animal> GetHungryAnimals() {
        return animals.Where(animal => (animal.userAnimal.isHungry)).ToList();
    }

    public List<Animal> GetFatAnimals() {
        return animals.Where(animal => (animal.userAnimal.isFat)).ToList();
    }

    public List<Animal> GetEatingAnimals() {
        return animals.Where(animal => (animal.userAnimal.isEating)).ToList();
    }

    /// <summary>
    /// Animals are rebuilt from saved state only when onCreate is true; other updates just run the
    /// base logic.
    /// </summary>
    public override void updateBuilding(bool onCreate = false) {
        base.updateBuilding();
        if (!onCreate) {
            return;
        }
        List<UserAnimal> userAnimals = GameManager.instance.gameState.getUserAnimals(userBuilding.id);
        foreach (UserAnimal servAnimal in userAnimals) {
            addAnimal(servAnimal);
        }
    }

    /// <summary>
    /// Only standing animals count, so a walking one is ignored. Distance is measured in the
    /// container's local units, and any animal closer than 0.4 to the point returns true.
    /// </summary>
    public bool HasAnimalNearPosition(Vector2 position) {
        foreach (Animal animal in animals) {
            if (!animal.isWalking && Vector2.Distance(animal.transform.localPosition, position) < 0.4) {
                return true;
            }
        }
        return false;
    }
}
