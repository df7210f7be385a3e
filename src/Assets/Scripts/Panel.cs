/*
 * A panel that shows one selected building, animal or extension at a time. Init stores the target
 * and hides the advice panel, and NeedsRedraw compares a new target with the stored one. Hide
 * clears every stored target, sets the hiding flags, clears any current draggable, and then plays
 * a hide animation, or deactivates the object at once when there is no Animator. OnEnable and
 * OnDisable reset the two flags to match the object's active state.
 */
using UnityEngine;

public class Panel : MonoBehaviour {
	public Building Building;
	public Animal Animal;
	public Extension Extension;
	public bool IsHidden = true;
	public bool IsHiding;

	protected string _animatorPrefix;

	void OnEnable(){
		IsHidden = false;
		IsHiding = false;
	}

	void OnDisable(){
		IsHidden = true;
		IsHiding = false;
	}

	public bool NeedsRedraw(Building building){
		if (building is BedBuilding && Building is BedBuilding){
			BedBuilding bed = building as BedBuilding;
			BedBuilding shownBed = Building as BedBuilding;
			// Two bed buildings count as different only when at least one has a seed and they are
			// not both ready. For example, two empty beds give false even when they are different
			// objects.
			return (bed.HasSeed || shownBed.HasSeed) && !(bed.IsReady && shownBed.IsReady);
		}
		return building != Building;
	}

	public bool NeedsRedraw(Animal animal){
		return animal != Animal;
	}

	public bool NeedsRedraw(Extension extension){
		return extension != Extension;
	}

	public virtual void Init(Building building){
		Building = building;
		GameManager.instance.GUI.HideAdvicePanel();
	}

	public virtual void Init(Animal animal){
		Animal = animal;
		GameManager.instance.GUI.HideAdvicePanel();
	}

	public virtual void Init(Extension extension){
		Extension = extension;
		GameManager.instance.GUI.HideAdvicePanel();
	}

	public virtual void Hide(bool skipCameraRestoringPositions = false) {
		Building = null;
		Animal = null;
		Extension = null;
		IsHidden = true;
		if (GameManager.instance.GUI.CurrentDraggable != null){
			GameManager.instance.GUI.CurrentDraggable.Clear();
		}
		IsHiding = true;
		// проигрывает анимацию hide в Панели , после этого компонент DeactivatePanel отключает панель.
		Animator anim = this.GetComponent<Animator>();
		if (anim != null){
			// The animation state is the subclass's _animatorPrefix plus "_hide" when a prefix is
			// set; otherwise it is the GameObject's name.
			anim.Play(_animatorPrefix != null ? (_animatorPrefix + "_hide") : gameObject.name);
		}else{
			DeactivatePanel();
		}
	}

	public virtual void DeactivatePanel() {
		gameObject.SetActive(false);
	}

	public virtual void ActivatePanel(){
		IsHidden = false;
	}
}
