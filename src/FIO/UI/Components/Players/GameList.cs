/*
 * Paged list of games fetched from /players/get_game_list. Load disables the paging buttons, shows
 * a spinner only if nothing is listed, and sends the player ids, page and limit. On success it
 * replaces all rows and adopts the page and totalPages the server returns. It then re-enables the
 * buttons that lead somewhere and builds one row per game. A partial page is padded with fillers;
 * an empty result gets a placeholder. The Page methods only change page and call Load.
 */
using System.Collections;
using System.Collections.Generic;

using Sellerel;

using LitJson;

using FIO.Commons.Components;
using FIO.Commons.Models;

using UnityEngine;
using UnityEngine.UI;

namespace FIO.UI.Components.Players
{
  public class GameList : MonoBehaviour
  {
    /// <summary>
    /// Both ids are sent as request parameters.
    /// </summary>
    public int playerId;
    public int killerPlayerId;

    public int page = 1;
    public int limit = 5;

    public Button start;
    public Button end;
    public Button prev;
    public Button next;

    public VerticalLayoutGroup data;

    private List<GameObject> loadedEntries = new List<GameObject>();

    /// <summary>
    /// Taken from the last response; it stays 0 until one arrives.
    /// </summary>
    private int totalPages;

    public void Load()
    {
      this.prev.interactable = this.end.interactable = this.start.interactable = this.next.interactable = false;

      // When rows are already shown, they stay visible until the response replaces them.
      if (this.loadedEntries.Count == 0)
      {
        GameObject spinner = GameObject.Instantiate(UIManager.instance.loaderPrefab);
        spinner.transform.SetParent(data.transform);
        spinner.transform.localScale = Vector3.one;
        this.loadedEntries.Add(spinner);
      }

      Request request = new Request()
        .secure(false)
        .endpoint("/players/get_game_list");

      Hashtable parameters = new Hashtable();
      parameters.Add("playerId", this.playerId);
      parameters.Add("killerPlayerId", this.killerPlayerId);
      parameters.Add("page", this.page);
      parameters.Add("limit", this.limit);

      Api.Get(request.parameters(parameters)
      .onSuccess(resp =>
      {
        // Everything tracked is destroyed here, including a spinner, fillers and placeholder.
        foreach (GameObject go in this.loadedEntries)
        {
          GameObject.Destroy(go);
        }
        this.loadedEntries.Clear();

        // The page the server returns overrides the requested one.
        this.page = (int)resp["page"];
        this.totalPages = (int)resp["totalPages"];

        // For page 1 of 3, Prev and Start are off while Next and End are on.
        if (this.page > 1)
          this.prev.interactable = this.start.interactable = true;
        else
          this.prev.interactable = this.start.interactable = false;

        if (this.page < this.totalPages)
          this.end.interactable = this.next.interactable = true;
        else
          this.end.interactable = this.next.interactable = false;

        List<GameListData> games = JsonMapper.ToObject<List<GameListData>>(resp["data"].ToJson());
        int loadedItems = 0;
        foreach (GameListData game in games)
        {
          GameObject go = GameObject.Instantiate(UIManager.instance.playersGameListEntryPrefab);
          go.transform.SetParent(this.data.transform);
          go.transform.localScale = Vector3.one;
          this.loadedEntries.Add(go);

          GameListEntry entry = go.GetComponent<GameListEntry>();

          // A null or empty killer name shows as Unknown.
          string killerPlayername = game.killerPlayername != null && game.killerPlayername.Length > 0 ? game.killerPlayername : "Unknown";
          // Builds rich text. {0:n0} groups digits in the current culture, e.g. 12345 as 12,345
          // under English.
          entry.text.text = "<b>" + game.playername + "</b> scored <b>" + string.Format("{0:n0}", game.score) + "</b> points <i>" + game.timeago + "</i>\nKilled by: <b><color=#FF7900FF>" + killerPlayername + "</color></b>";
          entry.gameId = game.id;
          entry.playername = game.playername;
          entry.score = game.score;

          loadedItems++;
        }

        // Fill out empty space to preserve the height of the list.
        if (loadedItems > 0)
        {
          // With limit 5 and 3 games, two fillers are added.
          for (; loadedItems < this.limit; loadedItems++)
          {
            GameObject go = GameObject.Instantiate(UIManager.instance.playersGameListFiller);
            go.transform.SetParent(this.data.transform);
            go.transform.localScale = Vector3.one;
            this.loadedEntries.Add(go);
          }
        }
        else
        {
          // Add 'nothing to display so it is clear the list is simply empty.
          GameObject go = GameObject.Instantiate(UIManager.instance.nothingToDisplayPrefab);
          go.transform.SetParent(this.data.transform);
          go.transform.localScale = Vector3.one;
          this.loadedEntries.Add(go);
        }
      }));
    }

    public void PageStart()
    {
      this.page = 1;
      this.Load();
    }

    public void PageEnd()
    {
      this.page = this.totalPages;
      this.Load();
    }

    public void PageNext()
    {
      // Not bounded here; the buttons are disabled at the first and last page.
      this.page++;
      this.Load();
    }

    public void PagePrev()
    {
      this.page--;
      this.Load();
    }
  }
}
