/*
 * Tests the panel stack through test panels whose lifecycle hooks append to one static log. Each
 * test calls StartUI, pushes panels with Appear, drives frames with Game.RunUntil until a callback
 * fires, then checks the stack order (top first), the panel states and the exact log sequence.
 * Because the log is shared and static, a test relies on StartUI or its own Clear to empty it, or
 * skips the entries written before the part it checks. The list tests bind strings into StackRow
 * through a ListItemSource's Binder and read them back by each row's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Seltaria.Tests
{
	// test panels: spawned as "Prefab/UIPanel/<name>" like the game's, recording their lifecycle calls
	public class StackPanel : PanelContext
	{
		/// <summary>
		/// Entries read "&lt;runtime type&gt;.&lt;hook&gt;", for example "StackPopup.AppearStart";
		/// GetType gives the subclass, so one Note serves every test panel.
		/// </summary>
		public static List<string> log = new List<string>();
		public StackPanel() { _showStatusBar = false; } // as before login, where the status bar has no account to show
		void Note(string what) { log.Add(GetType().Name + "." + what); }
		/// <summary>
		/// Each override calls base first and then notes the hook, so the log order is the order in
		/// which the stack called the hooks.
		/// </summary>
		protected override void OnAppearStart() { base.OnAppearStart(); Note("AppearStart"); }
		protected override void OnAppearFinish() { base.OnAppearFinish(); Note("AppearFinish"); }
		protected override void OnCovered(bool keepActivity) { base.OnCovered(keepActivity); Note("Covered"); }
		protected override void OnHideByCover() { base.OnHideByCover(); Note("HideByCover"); }
		protected override void OnUncoverStart(bool fromOpaqueFullScreen) { base.OnUncoverStart(fromOpaqueFullScreen); Note("UncoverStart"); }
		protected override void OnUncoverFinish(bool fromOpaqueFullScreen) { base.OnUncoverFinish(fromOpaqueFullScreen); Note("UncoverFinish"); }
		protected override void OnActiveInBack() { base.OnActiveInBack(); Note("ActiveInBack"); }
		protected override void OnDisappearStart() { base.OnDisappearStart(); Note("DisappearStart"); }
		protected override void OnDisappearFinish() { base.OnDisappearFinish(); Note("DisappearFinish"); }
	}

	/// <summary>
	/// An empty subclass, so the generic stack calls (Appear&lt;T&gt;, Disappear&lt;T&gt;,
	/// DisappearTo&lt;T&gt;) can tell two full-screen panels apart by type.
	/// </summary>
	public class StackFull : StackPanel
	{
	}

	public class StackFull2 : StackPanel
	{
	}

	// a popup: not opaque, so the panel under it stays shown
	public class StackPopup : StackPanel
	{
		public StackPopup()
		{
			_opaqueFullscreen = false;
			// The tests expect UI.instance.modalDeemer to be active while this popup is top and to
			// sit directly below it among its siblings.
			_hasDimmer = true;
		}
	}

	/// <summary>
	/// A row context with no behaviour of its own; the tests' Binder writes each item into data,
	/// which the checks then read back.
	/// </summary>
	public class StackRow : ListItemContext
	{
		public object data;
	}

	public class PanelStackTests
	{
		// the UI root of the Main scene, with the scene's own start (config, LoginPanel) held back so the stack holds only the test's panels
		static void StartUI()
		{
			Game.Start();
			UI.instance.mainScene.enabled = false;
			var phone = PhoneInterface.instance; // the providers the panel hooks log to, as MainScene.InitSingletons makes them
			StackPanel.log.Clear();
			// The predicate is never true, so this just runs frames for 0.05 s and lets start-up
			// work finish before the first Appear.
			Game.RunUntil(() => false, 0.05f);
		}

		static string[] Stack()
		{
			// Returns type names top first: with a popup over StackFull it gives { "StackPopup",
			// "StackFull" }.
			return UI.GetAllPanelContextsInStack().Select(p => p.GetType().Name).ToArray();
		}

		static T Appear<T>() where T : PanelContext
		{
			T appeared = null;
			// The third argument is called with the panel once it has appeared; the wait gives up
			// after 5 s and names the type in the failure.
			UI.Appear<T>(null, null, p => appeared = p);
			Assert.True(Game.RunUntil(() => appeared != null, 5f), typeof(T).Name + " did not finish appearing");
			return appeared;
		}

		static void Settle()
		{
			// Runs 0.1 s more so hooks that follow a completion callback, such as UncoverFinish,
			// are logged before the asserts.
			Game.RunUntil(() => false, 0.1f);
		}

		[Fact]
		public void PopupCoversTheTopAndTheBackKeyUncoversIt()
		{
			StartUI();
			var full = Appear<StackFull>();
			var popup = Appear<StackPopup>();
			Assert.Equal(new[] { "StackPopup", "StackFull" }, Stack());
			Assert.Same(popup, UI.GetTopPanelContext());
			Assert.True(full.IsActive());
			Assert.True(UI.instance.modalDeemer.gameObject.activeSelf);

			UI.DoHardwareBack();
			Assert.True(Game.RunUntil(() => Stack().Length == 1, 5f));
			Settle();
			Assert.Equal(new[] { "StackFull" }, Stack());
			Assert.Same(full, UI.GetTopPanelContext());
			Assert.Equal(PanelState.Top, full.state);
			Assert.False(UI.instance.modalDeemer.gameObject.activeSelf);
			// StackFull gets Covered but never HideByCover, because the popup is not opaque and
			// StackFull stays active under it.
			Assert.Equal(new[]
			{
				"StackFull.AppearStart", "StackFull.AppearFinish",
				"StackFull.Covered", "StackPopup.AppearStart", "StackPopup.AppearFinish",
				"StackPopup.DisappearStart", "StackPopup.DisappearFinish", "StackFull.UncoverStart", "StackFull.UncoverFinish",
			}, StackPanel.log);
		}

		[Fact]
		public void OpaquePanelHidesThoseUnderItAndShowsThemAgain()
		{
			StartUI();
			var full = Appear<StackFull>();
			var popup = Appear<StackPopup>();
			var full2 = Appear<StackFull2>();
			Assert.Equal(new[] { "StackFull2", "StackPopup", "StackFull" }, Stack());
			// The opaque StackFull2 hides both panels under it, not only the one directly below.
			Assert.False(full.IsActive());
			Assert.False(popup.IsActive());

			bool closed = false;
			UI.Disappear<StackFull2>(() => closed = true);
			Assert.True(Game.RunUntil(() => closed, 5f));
			Settle();
			Assert.Equal(new[] { "StackPopup", "StackFull" }, Stack());
			Assert.True(full.IsActive());
			Assert.True(popup.IsActive());
			Assert.Equal(PanelState.Top, popup.state);
			Assert.True(UI.instance.modalDeemer.gameObject.activeSelf);
			Assert.Equal(popup.transform.GetSiblingIndex() - 1, UI.instance.modalDeemer.transform.GetSiblingIndex());
			// Skip(5) drops StackFull's AppearStart, AppearFinish and Covered and StackPopup's
			// AppearStart and AppearFinish. When StackFull2 closes, StackFull comes back only as
			// ActiveInBack, since the popup above it becomes top again.
			Assert.Equal(new[]
			{
				"StackPopup.HideByCover", "StackFull.HideByCover", "StackFull2.AppearStart", "StackFull2.AppearFinish",
				"StackFull2.DisappearStart", "StackFull2.DisappearFinish",
				"StackFull.ActiveInBack", "StackPopup.UncoverStart", "StackPopup.UncoverFinish",
			}, StackPanel.log.Skip(5));
		}

		// as LoginPanel gives way to MainMenuPanel: the new panel appears, then the one under it is taken out
		[Fact]
		public void RemovingThePanelUnderTheTopLeavesTheTopAlone()
		{
			StartUI();
			var full = Appear<StackFull>();
			// The appear callback removes StackFull only after StackFull2 has appeared. Skip(2)
			// drops StackFull's own appear entries, and StackFull2 is never covered or uncovered.
			UI.Appear<StackFull2>(null, null, p => UI.RemovePanelInStack<StackFull>());
			Assert.True(Game.RunUntil(() => Stack().Length == 1, 5f));
			Settle();
			Assert.Equal(new[] { "StackFull2" }, Stack());
			Assert.Equal(PanelState.Top, UI.GetTopPanelContext().state);
			Assert.True(UI.GetTopPanelContext().IsActive());
			Assert.Equal(new[]
			{
				"StackFull.HideByCover", "StackFull2.AppearStart", "StackFull2.AppearFinish",
				"StackFull.DisappearStart", "StackFull.DisappearFinish",
			}, StackPanel.log.Skip(2));
		}

		[Fact]
		public void DisappearToPopsEverythingAboveAndUncoversIt()
		{
			StartUI();
			var full = Appear<StackFull>();
			Appear<StackFull2>();
			Appear<StackPopup>();
			StackPanel.log.Clear();

			PanelContext given = null;
			bool done = false;
			// The first callback gets the StackFull already in the stack, the same instance, so it
			// is uncovered and not appeared again; the panels above it disappear from the top
			// down.
			UI.DisappearTo<StackFull>(p => given = p, () => done = true);
			Assert.True(Game.RunUntil(() => done, 5f));
			Settle();
			Assert.Same(full, given);
			Assert.Equal(new[] { "StackFull" }, Stack());
			Assert.Same(full, UI.GetTopPanelContext());
			Assert.True(full.IsActive());
			Assert.Equal(PanelState.Top, full.state);
			Assert.Equal(new[]
			{
				"StackPopup.DisappearStart", "StackPopup.DisappearFinish",
				"StackFull2.DisappearStart", "StackFull2.DisappearFinish",
				"StackFull.UncoverStart", "StackFull.UncoverFinish",
			}, StackPanel.log);
		}

		// as logout does: no T in the stack, so it is emptied and a new T appears
		[Fact]
		public void DisappearToWithoutTheTypeClearsTheStackAndAppearsIt()
		{
			StartUI();
			Appear<StackFull2>();
			Appear<StackPopup>();
			StackPanel.log.Clear();

			StackFull given = null;
			bool done = false;
			// Here the callback gets a new StackFull, whose appear is logged only after both old
			// panels have finished disappearing.
			UI.DisappearTo<StackFull>(p => given = p, () => done = true);
			Assert.True(Game.RunUntil(() => done, 5f));
			Settle();
			Assert.NotNull(given);
			Assert.Equal(new[] { "StackFull" }, Stack());
			Assert.Same(given, UI.GetTopPanelContext());
			Assert.True(given.IsActive());
			Assert.Equal(new[]
			{
				"StackPopup.DisappearStart", "StackPopup.DisappearFinish",
				"StackFull2.DisappearStart", "StackFull2.DisappearFinish",
				"StackFull.AppearStart", "StackFull.AppearFinish",
			}, StackPanel.log);
		}

		[Fact]
		public void MessageBoxCloseCallbackTellsWhichButton()
		{
			StartUI();
			var full = Appear<StackFull>();
			// One pass clicks OK (button 0) and one clicks cancel (button 1); the flags are reset
			// each pass, so only the clicked button's action may run.
			foreach (bool ok in new[] { true, false })
			{
				bool? closedWithOk = null;
				bool okCalled = false, cancelCalled = false;
				UI.ShowMessageBoxST("Test", () => okCalled = true, true, () => cancelCalled = true, b => closedWithOk = b);
				// The wait needs the box in the Top state, not merely present, so the click comes
				// after it has finished appearing.
				Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null && Game.Top<MessageBoxPanel>().state == PanelState.Top, 5f));
				var box = Game.Top<MessageBoxPanel>();
				if (ok)
					box.OnClickButton0();
				else
					box.OnClickButton1();
				Assert.True(Game.RunUntil(() => closedWithOk != null, 5f));
				Assert.Equal(ok, closedWithOk.Value);
				Assert.Equal(ok, okCalled);
				Assert.Equal(!ok, cancelCalled);
				Settle();
				Assert.Same(full, UI.GetTopPanelContext());
			}

			// use2DepthDisappearWhenOk: OK also takes the panel under the box away
			Appear<StackFull2>();
			bool? twoDepthOk = null;
			// Here the box sits over StackFull2, so OK removes both and leaves StackFull top.
			UI.ShowMessageBoxST("Test", null, true, null, b => twoDepthOk = b, true);
			Assert.True(Game.RunUntil(() => Game.Top<MessageBoxPanel>() != null && Game.Top<MessageBoxPanel>().state == PanelState.Top, 5f));
			Game.Top<MessageBoxPanel>().OnClickButton0();
			Assert.True(Game.RunUntil(() => twoDepthOk != null, 5f));
			Settle();
			Assert.True(twoDepthOk.Value);
			Assert.Equal(new[] { "StackFull" }, Stack());
			Assert.Equal(PanelState.Top, full.state);
		}

		// the rows a grid shows, laid out in order, as the Binder filled them
		[Fact]
		public void ListItemSourceFeedsTheGridInOrder()
		{
			StartUI();
			var template = new GameObject("StackRow").AddComponent<StackRow>();
			template.gameObject.SetActive(false);
			var gridEx = new GameObject("ListEx");
			gridEx.AddComponent<UIGridEx>().listItemTemplate = template;
			var gridN = new GameObject("ListN");
			gridN.AddComponent<UIGridN>().listItemTemplate = template;

			foreach (var grid in new[] { gridEx, gridN })
			{
				var source = grid.AddComponent<ListItemSource>();
				source.Binder = (index, context, data) => ((StackRow)context).data = data;
				// Traced: AddRange gives [a,b,c]; Insert(1,"x") gives [a,x,b,c]; RemoveAt(0) gives
				// [x,b,c]; Remove("c") gives [x,b]; source[1]="y" gives [x,y]; Add("d") gives
				// [x,y,d].
				source.AddRange(new[] { "a", "b", "c" });
				source.Insert(1, "x");
				source.RemoveAt(0);
				source.Remove("c");
				source[1] = "y";
				source.Add("d");
				Settle();

				// Sorting by descending y, then x, reads the rows top to bottom and left to right,
				// whatever number of rows per line each grid lays out.
				var shown = grid.GetComponentsInChildren<StackRow>()
					.OrderBy(r => -r.transform.localPosition.y).ThenBy(r => r.transform.localPosition.x)
					.Select(r => r.data);
				Assert.Equal(new object[] { "x", "y", "d" }, shown);
			}
		}

		// a long list in a scroll view: only the rows in view need a context, and each shown one holds its row's data
		[Fact]
		public void ScrolledListShowsTheRowsInView()
		{
			StartUI();
			var template = new GameObject("StackRow").AddComponent<StackRow>();
			template.gameObject.SetActive(false);
			var view = new GameObject("View").AddComponent<ScrollRect>();
			view.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 500);
			var grid = new GameObject("List").AddComponent<UIGridEx>();
			grid.transform.SetParent(view.transform, false);
			grid.listItemTemplate = template;
			// One row per line makes a row's index its vertical slot: row i sits at y = -200 * i,
			// as the key at the assert below assumes.
			grid.maxPerLine = 1;
			var source = grid.gameObject.AddComponent<ListItemSource>();
			source.Binder = (index, context, data) => ((StackRow)context).data = data;
			source.AddRange(Enumerable.Range(0, 10).Select(i => "r" + i));
			Settle();

			grid.transform.localPosition = new Vector3(0, 1250, 0); // rows 4-7 (y -800 to -1400) in view
			// After the removal and the insert the items are r0, r1, new, r2, r3, r4, r5, r7, r8,
			// r9, so row 4 must now show "r3" and row 7 "r7".
			source.RemoveAt(6);
			source.Insert(2, "new");
			Settle();
			var shown = grid.GetComponentsInChildren<StackRow>().ToDictionary(r => (int)Math.Round(-r.transform.localPosition.y / 200f), r => r.data);
			// Subset checks that rows 4 to 7 all have a shown context; extra rows outside the view
			// may also exist, but each shown row must hold source at its own index.
			Assert.Subset(new HashSet<int>(shown.Keys), new HashSet<int> { 4, 5, 6, 7 });
			Assert.All(shown, row => Assert.Equal(source[row.Key], row.Value));
		}
	}
}
