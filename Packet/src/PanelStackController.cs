/*
 * Keeps a stack of PanelContexts and runs their transitions as coroutines. Appear spawns a panel
 * by class name, covers or hides the panels already shown, pushes it and plays its appear.
 * Disappear and DisappearTo pop panels, then Uncover brings back the panel left on top and moves
 * the modal dimmer. An opaque full-screen panel deactivates every active panel under it, while a
 * non-opaque one covers only the current top. RemovePanelInStack skips the animation but still
 * uncovers the next panel, running that on UI.instance's coroutine runner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Drives the panels of UI: the stack of PanelContexts and their lifecycle (appear, cover, uncover, disappear).
public class PanelStackController
{
	/// <summary>
	/// Handed to each spawned panel's Init.
	/// </summary>
	private GameObject uiRoot;
	private PanelStack panelStack = new PanelStack();

	public PanelStackController(GameObject uiRoot)
	{
		this.uiRoot = uiRoot;
	}

	public void Log()
	{
		this.panelStack.Log();
	}

	public PanelContext GetTopPanelContext()
	{
		return this.panelStack.Peek();
	}

	public bool IsExistPanelInStack<T>()
	{
		return this.panelStack.Contains<T>();
	}

	public PanelContext GetPanelInStack<T>()
	{
		return this.panelStack.Get<T>();
	}

	public void RemovePanelInStack<T>()
	{
		var panelContext = this.panelStack.Get<T>();
		// With no panel of type T in the stack, nothing happens.
		if (panelContext != null)
		{
			RemovePanelInStack(panelContext);
		}
	}

	// takes the panel out at once, without animation
	public void RemovePanelInStack(PanelContext panelContext)
	{
		var result = this.panelStack.PopAndPeek(panelContext);
		// PopAndPeek gives null when the panel is not in the stack, so nothing is removed or
		// uncovered.
		if (result == null)
		{
			return;
		}
		panelContext.DisappearImmediately();
		// Only removing the top panel uncovers the one now on top; the uncover is started as a
		// separate coroutine because this method returns at once.
		if (result.isPopAtTop && result.peekedContext != null)
		{
			UI.instance.StartCoroutine(Uncover(result.peekedContext, panelContext.OpaqueFullscreen));
		}
	}

	public List<PanelContext> GetAllPanelContextsInStack()
	{
		return this.panelStack.GetAllPanelContextsInStack();
	}

	public PanelContext FindPanelInStack(Func<PanelContext, bool> checkFunc)
	{
		return this.panelStack.Find(checkFunc);
	}

	public IEnumerator Appear<T>(Action<T> beforeAppearStart, Action<T> afterDisappearFinish) where T : PanelContext
	{
		// Each callback argument is cast back to T, and a null callback is skipped.
		return Appear(typeof(T).Name, p => beforeAppearStart.CallIfNotNull((T)p), p => afterDisappearFinish.CallIfNotNull((T)p));
	}

	public IEnumerator Appear(string className, Action<PanelContext> beforeAppearStart, Action<PanelContext> afterDisappearFinish)
	{
		var panelContext = UI.SpawnPanelObject(className).GetComponent<PanelContext>();
		// afterDisappearFinish is passed to the panel's Init, bound to this panel.
		panelContext.Init(this.uiRoot, () => afterDisappearFinish.CallIfNotNull(panelContext));

		// cover what is shown now: an opaque full-screen panel hides every panel under it
		foreach (var covered in this.panelStack.GetAllPanelContextsInStack().ToArray())
		{
			// Inactive panels are already hidden and are skipped.
			if (!covered.IsActive())
			{
				continue;
			}
			// Example: with active panels A and B (B on top), a new opaque panel hides and
			// deactivates both; a non-opaque one only covers B.
			if (panelContext.OpaqueFullscreen)
			{
				yield return covered.HideByCover();
				// Deactivated only after its hide-by-cover coroutine has finished.
				covered.gameObject.SetActive(false);
			}
			else if (covered == this.panelStack.Peek())
			{
				yield return covered.Cover(true);
			}
		}

		// Pushed before its appear, so Peek already returns the new panel while it animates.
		this.panelStack.Push(panelContext);
		// The last sibling is drawn above the other panels under the same parent.
		panelContext.transform.SetAsLastSibling();

		// Captured once, so the loading cover hidden after the appear is the one shown before it.
		bool loadingCover = panelContext.UseLoadingCover;
		if (loadingCover)
		{
			MonoSingleton<UILoadingEff>.instance.ShowLoadingCover();
		}
		yield return panelContext.Appear(() => beforeAppearStart.CallIfNotNull(panelContext));
		if (loadingCover)
		{
			MonoSingleton<UILoadingEff>.instance.HideLoadingCover();
		}
		UI.UpdateStatusBarState();
	}

	public IEnumerator Disappear(PanelContext panelContext)
	{
		// A panel not in the stack ends the coroutine without any animation.
		var result = this.panelStack.PopAndPeek(panelContext);
		if (result == null)
		{
			yield break;
		}
		yield return panelContext.Disappear();
		// When the closed panel was not on top, nothing is uncovered and only the dimmer is moved.
		if (result.isPopAtTop && result.peekedContext != null)
		{
			// the panel under a modal that closed; then its uncover starts its timer again
			if (!panelContext.OpaqueFullscreen)
			{
				result.peekedContext.UncoverWithModal(panelContext);
			}
			// Whether the closed panel was opaque full-screen decides how the panel now on top
			// finishes its uncover.
			yield return Uncover(result.peekedContext, panelContext.OpaqueFullscreen);
		}
		else
		{
			UpdateDimmer();
		}
	}

	public IEnumerator Disappear<T>()
	{
		var panelContext = this.panelStack.Get<T>();
		if (panelContext != null)
		{
			yield return Disappear(panelContext);
		}
	}

	// pops every panel above panelContext, then shows panelContext again
	public IEnumerator DisappearTo(PanelContext panelContext, Action<PanelContext> beforeNewPanelAppearStart)
	{
		// A panel that is not in the stack ends the coroutine at once.
		if (this.panelStack.Find(p => p == panelContext) == null)
		{
			yield break;
		}
		// Becomes true if any popped panel was opaque full-screen; popping a modal and then an
		// opaque panel gives true.
		bool fromOpaqueFullScreen = false;
		while (this.panelStack.Peek() != panelContext)
		{
			// Without an argument PopAndPeek pops the current top.
			var popped = this.panelStack.PopAndPeek().poppedContext;
			fromOpaqueFullScreen |= popped.OpaqueFullscreen;
			yield return popped.Disappear();
		}
		// Called before the uncover starts, so the panel can be set up before it shows again.
		beforeNewPanelAppearStart.CallIfNotNull(panelContext);
		yield return Uncover(panelContext, fromOpaqueFullScreen);
	}

	// with no T in the stack, the stack is emptied and a new T appears
	public IEnumerator DisappearTo<T>(Action<T> beforeNewPanelAppearStart) where T : PanelContext
	{
		var panelContext = this.panelStack.Get<T>();
		if (panelContext != null)
		{
			yield return DisappearTo(panelContext, p => beforeNewPanelAppearStart.CallIfNotNull((T)p));
			yield break;
		}
		// Each panel is popped and plays its disappear in turn, one after another.
		while (this.panelStack.Count > 0)
		{
			yield return this.panelStack.PopAndPeek().poppedContext.Disappear();
		}
		// The stack is empty here, so this unsets the dimmer.
		UpdateDimmer();
		// No callback is given for the new panel's disappear.
		yield return Appear<T>(beforeNewPanelAppearStart, null);
	}

	public void OnHardwareBack()
	{
		var top = this.panelStack.Peek();
		// A top panel flagged _ignoreBeingCurrentPanel gets no back press, and the press goes to
		// no other panel.
		if (top != null && !top._ignoreBeingCurrentPanel)
		{
			top.OnHardwareBack();
		}
	}

	// brings the new top back, and the panels under it up to the first opaque full-screen one
	private IEnumerator Uncover(PanelContext top, bool fromOpaqueFullScreen)
	{
		// An opaque top hides everything below it, so nothing behind it is reactivated.
		if (!top.OpaqueFullscreen)
		{
			foreach (var back in this.panelStack.GetAllPanelContextsInStack().ToArray())
			{
				if (back == top)
				{
					continue;
				}
				if (!back.IsActive())
				{
					back.ActiveInBack();
				}
				// The first opaque full-screen panel reached is reactivated, then the loop stops,
				// so panels beyond it stay hidden.
				if (back.OpaqueFullscreen)
				{
					break;
				}
			}
		}
		// Read before UncoverStart; a panel that was inactive also runs its lazy load after the
		// dimmer and status bar are updated.
		bool wasActive = top.IsActive();
		yield return top.UncoverStart(wasActive);
		UpdateDimmer();
		UI.UpdateStatusBarState();
		if (!wasActive)
		{
			yield return top.InitLazyLoadStart(false);
		}
		top.UncoverFinish(fromOpaqueFullScreen);
	}

	// the modal dimmer sits right under the top panel when that one has a dimmer
	private void UpdateDimmer()
	{
		var top = this.panelStack.Peek();
		if (top == null || !top.HasDimmer)
		{
			UI.instance.UnsetModalDeemer();
			return;
		}
		int panelIndex = top.transform.GetSiblingIndex();
		int dimmerIndex = UI.instance.modalDeemer.transform.GetSiblingIndex();
		// The index allows for the dimmer's own slot: with the panel at 5 and the dimmer at 2 it
		// passes 4, with the dimmer at 7 it passes 5.
		UI.instance.SetModalDeemer(dimmerIndex < panelIndex ? panelIndex - 1 : panelIndex);
	}
}
