/*
 * Builds the vertical list of activity tab buttons each time this object is enabled and removes it
 * each time it is disabled. Initialize must run first, because until it sets game both OnEnable
 * and OnDisable return at once. createButtons clones the button template once for a fixed first
 * entry and once per activity info, tagging each clone's payload with its position.
 * UpdateScrollArea then stacks the clones top to bottom in the scroll panel. On disable the clones
 * are destroyed and the stored callback asks the activity manager to load activities again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//活动页面左侧按钮列表
public class ActivityButtonClone : MonoBehaviour
{
    private Game game;
    public GameObject button;
    public UIScrollableHorizontalPanelBase scrollPanel;
    /// <summary>
    /// Static, so the last list read by createButtons is shared by every instance of this
    /// component.
    /// </summary>
    private static BetterList<ActivityInfo> activityInfos;
    public List<GameObject> buttonList;
    public UIAtlas atlas_activity;
    public UIAtlas atlas;
	private Action onTabChange;
    
    public void Start ()
    {
    }
    
    private void createButtons()
    {
        buttonList.Clear();
        activityInfos = game.Director.gameActivityManager.activityInfos;
		// The first button uses the activity atlas and a fixed sprite with no title, and its
		// payload is 0.
		GameObject topButton = (GameObject) Instantiate(button);
        topButton.transform.parent = scrollPanel.ScrollRoot;
        topButton.GetComponent<ActivityButton>().icon.spriteName = string.Empty;
        topButton.GetComponent<ActivityButton>().icon.atlas = atlas_activity;
        topButton.GetComponent<ActivityButton>().icon.spriteName = "ui_btn_act_vip_off";
        topButton.GetComponent<ActivityButton>().title.text = string.Empty;
        topButton.GetComponent<UIButtonSimple>().payload=0;
        topButton.transform.localScale = new Vector3(1,1,0);
        topButton.SetActive(true);
        buttonList.Add(topButton);
        for (int i = 0; i < activityInfos.size; i++){
			GameObject newButton = (GameObject) Instantiate(button);
        	newButton.transform.parent = scrollPanel.ScrollRoot;
            newButton.transform.localScale = new Vector3(1,1,0);
            newButton.GetComponent<ActivityButton>().icon.spriteName = string.Empty;
            newButton.GetComponent<ActivityButton>().icon.atlas = atlas;
            newButton.GetComponent<ActivityButton>().icon.spriteName = "btn_green";
            newButton.GetComponent<ActivityButton>().title.text = activityInfos[i].name;
            // Payload is offset by one because slot 0 belongs to the top button, so the activity
            // at i = 2 gets payload 3.
            newButton.GetComponent<UIButtonSimple>().payload=i+1;
            newButton.SetActive(true);
            buttonList.Add(newButton);
        }
        this.UpdateScrollArea(true);
    }
    
    public void Initialize(Game game)
    {
        this.game = game;
		// The callback is only invoked from OnDisable, so leaving the activity page triggers
		// loadActivity.
		onTabChange = () => {
            game.Director.gameActivityManager.loadActivity();
        };
    }
    
    public void OnEnable()
    {
        if (game == null)
        {
            return;
        }
        createButtons();
    }
    
    public void OnDisable()
    {
        if (game == null)
        {
            return;
        }
        // Every clone made by createButtons is destroyed here and OnEnable rebuilds them, so
        // toggling the panel always shows the current activity list.
        for (int i = 0; i < buttonList.Count; i++){
            Destroy(buttonList[i].gameObject);
        }
        buttonList.Clear();
		onTabChange();
    }
    
    /// <summary>
    /// Width is the widest button, and height is the sum of all heights plus half of the first
    /// button's height. Example: three buttons 100 tall give a height of 350.
    /// </summary>
    void UpdateScrollArea(bool focusBottom = false)
    {
        Vector2 totalPanelSize = new Vector2(0, 0);
        for (int i = 0; i < buttonList.Count; i ++) {
            GameObject tile = buttonList[i];
            UIContainer c = tile.GetComponent<UIContainer>();
            totalPanelSize.x = Mathf.Max(totalPanelSize.x, c.size.x);
            totalPanelSize.y += c.size.y;
            if (i == 0){
				totalPanelSize.y += c.size.y * 0.5f;
            }
        }
            
        // Tiles are laid downward from y = panelHeight, the larger of content and panel height,
        // each centred half its height below the running top. With 350 of content in a 500 panel,
        // 100-tall tiles sit at y = 450, 350 and 250.
        float panelHeight = totalPanelSize.y > scrollPanel.size.y ? totalPanelSize.y : scrollPanel.size.y;
        Vector3 tilePosition = new Vector3(totalPanelSize.x * 0.5f, panelHeight, 0);
        for (int i = 0; i < buttonList.Count; i ++) {
            GameObject tile = buttonList[i];
            UIContainer c = tile.GetComponent<UIContainer>();
            tile.transform.localPosition = tilePosition - new Vector3(0, c.size.y * 0.5f, 0);
            tilePosition -= new Vector3(0, c.size.y, 0);
        }
            
        scrollPanel.SetTotalContentSize(totalPanelSize.x, totalPanelSize.y);
        // With focusBottom, content shorter than the panel gets scroll 0; otherwise the scroll is
        // minus the overflow, so 700 of content in a 500 panel gives -200.
        if (focusBottom){
            if (totalPanelSize.y < scrollPanel.size.y){
                scrollPanel.SetScroll(new Vector2(0,0));
            }else{
                scrollPanel.SetScroll(new Vector2(0, -(totalPanelSize.y-scrollPanel.size.y)));
            }
        }
    }
}
