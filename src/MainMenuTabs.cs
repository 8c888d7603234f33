/*
 * Runs the main menu tab strip, where each Tab pairs a content object with a button and a hidden
 * flag. InitializePages creates and initializes every MainMenuTab hosted by an Instantiator2,
 * shows only tab 0, and routes each button's clicks to TabButtonClicked with its index. Setting
 * SelectedTab swaps the button states, then either toggles the content objects directly or runs
 * AnimateViews on a manually stepped fiber. AnimateViews sends TabShown/TabHidden messages and
 * fades content through IViewFader components. Update steps that fiber every frame, and TabChanged
 * fires after each real change.
 */
using UnityEngine;
using System.Collections;
using System;

public class MainMenuTabs : MonoBehaviour
{

    [Serializable]
    public class Tab
    {
        public bool hidden = false;
        public GameObject tab;
        public MainMenuTabButton button;

        public void SetActive(bool active)
        {
            // A tab with a null button is left unchanged.
            if (button != null)
            {
                // A hidden tab's button is never shown as active, and its object is deactivated;
                // for example, hidden=true with active=true leaves IsActive false.
                button.IsActive = (active && !hidden);
                button.gameObject.SetActive(!hidden);
            }
        }
    }


    private Game game;

    public Tab[] tabs;

    private Fibers.Fiber animateFiber;

    public void InitializePages(Game game)
    {
        this.game = game;


        for (int i = 0; i < this.tabs.Length; ++i)
        {
            var inst = this.tabs[i].tab.GetComponent<Instantiator2>();
            // Tabs without an Instantiator2 are skipped; for the rest, the instance gets its
            // button before Initialize, so Initialize can use it.
            if (inst != null)
            {
                inst.DisableAutomaticInstanceCreation = true;
                var tb = inst.GetInstanceAs<MainMenuTab>();
                tb.tabButton = tabs[i].button;
                tb.Initialize(game);
            }
        }


        for (int i = 0; i < this.tabs.Length; i++)
        {
            // Only index 0 starts active, which matches the default value 0 of selectedTab.
            this.tabs[i].SetActive(i == 0);
            this.tabs[i].tab.SetActive(i == 0);

            if (this.tabs[i].button == null)
                continue;

            // Each non-null button needs a UIButtonSimple; a click calls TabButtonClicked with the
            // tab index as payload.
            var b = this.tabs[i].button.gameObject.GetComponent<UIButtonSimple>();
            b.receiver = this.gameObject;
            b.methodName = "TabButtonClicked";
            b.payload = i;

        }

        // In the Manual bucket the fiber moves only when Update or the SelectedTab setter calls
        // Step.
        animateFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
        DisableFade = false;
    }

    public void SetTabHidden(int index, bool hide)
    {
        tabs[index].hidden = hide;
        // Changing the hidden flag always sets the button inactive; SelectedTab and the content
        // object are not changed.
        tabs[index].SetActive(false);
    }

    private void Update()
    {
        if (this.animateFiber != null)
        {
            this.animateFiber.Step();
        }
    }

    private void TabButtonClicked(UIEvent e)
    {
        int tabIndex = (int)e.payload;
        this.SelectedTab = tabIndex;
    }

    public event System.Action<MainMenuTabs> TabChanged;

    public int SelectedTab
    {
        get
        {
            return selectedTab;
        }
        set
        {
            // Selecting the current index again does nothing, so there is no fade and no
            // TabChanged.
            if (this.selectedTab == value)
            {
                return;
            }

            // The outgoing tab is read before selectedTab changes; value must be a valid index
            // into tabs.
            Tab tabFadeOut = this.tabs[this.selectedTab];
            this.selectedTab = value;
            Tab tabFadeIn = this.tabs[this.selectedTab];
            tabFadeOut.SetActive(false);
            tabFadeIn.SetActive(true);

            // InitializePages sets DisableFade to false; when it is true, the swap happens at once
            // and no TabShown/TabHidden messages or fades occur.
            if (DisableFade)
            {
                tabFadeOut.tab.SetActive(false);
                tabFadeIn.tab.SetActive(true);
            }
            else
            {
                this.animateFiber.Start(this.AnimateViews(tabFadeIn.tab, tabFadeOut.tab));
                // One immediate Step starts AnimateViews in this call, before TabChanged fires,
                // instead of waiting for the next Update.
                this.animateFiber.Step();
            }

            if (TabChanged != null)
                TabChanged(this);

        }
    }

    public bool DisableFade { get; set; }
    private int selectedTab;

    public string SelectedTabName
    {
        get
        {
            // An index outside the tabs array yields an empty name.
            if (this.selectedTab < 0 || this.selectedTab >= this.tabs.Length)
            {
                return string.Empty;
            }

            return this.tabs[this.selectedTab].tab.name;
        }
    }

    /// <summary>
    /// Returns the first tab, in array order, whose content object has a T component, or null if
    /// none has one.
    /// </summary>
    public T GetTab<T>() where T : MonoBehaviour
    {
        for (int i = 0; i < this.tabs.Length; i++)
        {
            T tab = tabs[i].tab.GetComponent<T>();
            if (tab != null)
                return tab;
        }

        return null;
    }

    public void ShowTab(string tabName)
    {

        // Names are compared case-insensitively and the first match wins; no match leaves the
        // selection unchanged, and a null tabName throws.
        tabName = tabName.ToLowerInvariant();

        for (int i = 0; i < this.tabs.Length; i++)
        {
            if (tabs[i].tab.name.ToLowerInvariant() == tabName)
            {
                this.SelectedTab = i;
                break;
            }
        }

    }

    private IEnumerator AnimateViews(GameObject fadeIn, GameObject fadeOut)
    {
        // The yielded OnExit object holds the step that deactivates fadeOut, so the old tab is not
        // switched off up front.
        yield return new Fibers.Fiber.OnExit
            (() =>
            {
                if (fadeOut != null)
                {
                    fadeOut.SetActive(false);
                }
            }
            );

        if (fadeIn != null)
        {
            fadeIn.SetActive(true);

            var inst = fadeIn.GetComponent<Instantiator2>();
            if (inst != null)
            {
                // TabShown goes both to the Instantiator2 instance and to the tab object itself;
                // DontRequireReceiver makes each receiver optional.
                inst.GetInstance().SendMessage("TabShown", SendMessageOptions.DontRequireReceiver);
            }

            this.game.Director.Analytics.LogTabShown(fadeIn.name);

            fadeIn.SendMessage("TabShown", SendMessageOptions.DontRequireReceiver);
            var container = fadeIn.GetComponentsInChildren<UIContainer>();
            for (int i = 0; i < container.Length; i++)
            {
                // Each UIContainer in the newly active tab is laid out again.
                container[i].DoLayout();
            }
        }

        if (fadeOut != null)
        {
            var inst = fadeOut.GetComponent<Instantiator2>();
            if (inst != null)
            {
                inst.GetInstance().SendMessage("TabHidden", SendMessageOptions.DontRequireReceiver);
            }

            fadeOut.SendMessage("TabHidden", SendMessageOptions.DontRequireReceiver);
        }

        // Fade in new tab
        if ((fadeIn != null) && (fadeOut != null))
        {
            // When both tabs exist, FiberHelper.Compound runs the fade-in and fade-out together.
            yield return FiberHelper.Compound(
                this.Fade(fadeIn, IViewFadeDirection.In),
                this.Fade(fadeOut, IViewFadeDirection.Out)
                );
        }
        else if (fadeIn != null)
        {
            yield return this.Fade(fadeIn, IViewFadeDirection.In);
        }
        else if (fadeOut != null)
        {
            yield return this.Fade(fadeOut, IViewFadeDirection.Out);
        }
    }

    public IEnumerator Fade(GameObject gameObject, IViewFadeDirection direction)
    {
        var faders = gameObject.GetComponentsInChildren<IViewFader>();
        var buttonScales = gameObject.GetComponentsInChildren<ButtonAnimationHandler>();

        // A tab with no IViewFader finishes at once, and its ButtonAnimationHandlers are left
        // untouched.
        if (faders.Length == 0)
            yield break;

        foreach (var bs in buttonScales)
        {
            // Button animation handlers are disabled for the length of the fade.
            bs.enabled = false;
        }

        for (int i = 0; i < faders.Length; ++i)
        {
            faders[i].FadeStarted(null, direction);
        }

        bool finished = false;
        // This repeats once per frame until no fader's Fade returns true; every fader is stepped
        // on each pass.
        while (!finished)
        {
            finished = true;
            for (int i = 0; i < faders.Length; ++i)
            {
                if (faders[i].Fade(null, direction))
                {
                    finished = false;
                }
            }
            yield return null;
        }

        for (int i = 0; i < faders.Length; ++i)
        {
            faders[i].FadeEnded(null, direction);
        }

        if (direction == IViewFadeDirection.Out)

            foreach (var bs in buttonScales)
            {
                bs.enabled = true;
            }
    }
}
