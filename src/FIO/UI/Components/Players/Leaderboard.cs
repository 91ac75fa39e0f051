/*
 * Paged leaderboard whose type selects the endpoint, the header and the score format. LoadData
 * shows a spinner only when the list is empty and disables the paging buttons. It then sends the
 * session, page, limit and playerId. Errors are shown through UIManager's top message. On success
 * it clears all rows and adopts the server's page and totalPages. It then sets the header for the
 * world, continent and country types and enables the paging buttons that lead somewhere. Finally
 * it builds ranked rows, padded with fillers or replaced by a nothing-to-display placeholder.
 */
using System.Collections;
using System.Collections.Generic;

using Sellerel;

using LitJson;

using FIO.Commons.Components;
using FIO.Commons.Models;

using UnityEngine;
using UnityEngine.UI;
using FIO.Server.Components;

namespace FIO.UI.Components.Players
{
  public class Leaderboard : MonoBehaviour
  {
    public LeaderboardType type;

    public int page = 1;
    public int limit = 10;

    public int playerId;

    public Text header;
    public VerticalLayoutGroup data;
    public Button pageStart;
    public Button pageEnd;
    public Button pageNext;
    public Button pagePrev;

    private List<GameObject> loadedEntries = new List<GameObject>();

    /// <summary>
    /// Comes from the last successful response; 0 before any.
    /// </summary>
    private int totalPages;

    public void StartPage()
    {
      this.page = 1;
      this.LoadData();
    }

    public void EndPage()
    {
      this.page = this.totalPages;
      this.LoadData();
    }

    public void NextPage()
    {
      this.page++;
      this.LoadData();
    }

    public void PrevPage()
    {
      this.page--;
      this.LoadData();
    }

    /// <summary>
    /// Destroys every tracked object, whether rows, spinner, fillers or placeholder.
    /// </summary>
    public void ClearData()
    {
      foreach (GameObject go in this.loadedEntries)
        GameObject.Destroy(go);

      this.loadedEntries.Clear();
    }

    public void LoadData()
    {
      // When rows exist, they remain until the response clears them.
      if (this.loadedEntries.Count <= 0)
      {
        GameObject spinner = GameObject.Instantiate(UIManager.instance.loaderPrefab);
        spinner.transform.SetParent(this.data.transform);
        spinner.transform.localScale = Vector3.one;
        this.loadedEntries.Add(spinner);
      }

      this.pagePrev.interactable = false;
      this.pageNext.interactable = false;
      this.pageStart.interactable = false;
      this.pageEnd.interactable = false;

      string endpoint = string.Empty;

      switch (this.type)
      {
        case LeaderboardType.world:
          endpoint = "/players/get_world_leaderboard";
          break;
        case LeaderboardType.continent:
          endpoint = "/players/get_continent_leaderboard";
          break;
        case LeaderboardType.country:
          endpoint = "/players/get_country_leaderboard";
          break;
        case LeaderboardType.friends:
          endpoint = "/players/get_friend_leaderboard";
          break;
        case LeaderboardType.bestScore:
          endpoint = "/players/get_best_score_leaderboard";
          break;
        case LeaderboardType.bestMultiplier:
          endpoint = "/players/get_best_multiplier_leaderboard";
          break;
        case LeaderboardType.mostFlies:
          endpoint = "/players/get_best_flies_leaderboard";
          break;
        case LeaderboardType.mostFrogs:
          endpoint = "/players/get_best_frogs_leaderboard";
          break;
      }

      // Built with secure(true); the parameters include the player session.
      Request request = new Request()
        .secure(true)
        .endpoint(endpoint);

      Hashtable parameters = new Hashtable();
      parameters.Add("playerSession", Game.instance.playerSession);
      parameters.Add("page", this.page);
      parameters.Add("limit", this.limit);
      parameters.Add("playerId", this.playerId);

      Api.Get(request.parameters(parameters).onError(error =>
      {
        UIManager.instance.TopMessage_Error("Failed to load leaderboard: " + error, 5);
      })
      .onSuccess(data =>
      {
        this.ClearData();

        this.page = (int)data["page"];
        this.totalPages = (int)data["totalPages"];

        // Types without a case here keep whatever header text they already had.
        switch (this.type)
        {
          case LeaderboardType.world:
            this.header.text = "WORLD LEADERBOARD";
            break;
          case LeaderboardType.continent:
            // continentId indexes ClientServer.instance.continents, and the name is upper-cased.
            this.header.text = ClientServer.instance.continents[(int)data["continentId"]].name.ToUpper() + " LEADERBOARD";
            break;
          case LeaderboardType.country:
            this.header.text = ClientServer.instance.countries[(int)data["countryId"]].name.ToUpper() + " LEADERBOARD";
            break;
        }

        if (this.page > 1)
          this.pagePrev.interactable = this.pageStart.interactable = true;
        else
          this.pagePrev.interactable = this.pageStart.interactable = false;

        // On the last page, End and Next are turned off.
        if (this.page < this.totalPages)
          this.pageEnd.interactable = this.pageNext.interactable = true;
        else
          this.pageEnd.interactable = this.pageNext.interactable = false;

        List<LeaderboardData> boardEntries = JsonMapper.ToObject<List<LeaderboardData>>(data["data"].ToJson());

        // Rank of the first row: page 3 with limit 10 starts at #21.
        int currentPos = (this.page - 1) * this.limit + 1;

        int loadedItems = 0;
        foreach (LeaderboardData boardEntry in boardEntries)
        {
          GameObject go = GameObject.Instantiate(UIManager.instance.playersLeaderboardDataEntryPrefab);
          go.transform.SetParent(this.data.transform);
          go.transform.localScale = Vector3.one;
          this.loadedEntries.Add(go);

          LeaderboardDataEntry entry = go.GetComponent<LeaderboardDataEntry>();
          entry.playerId = boardEntry.id;
          entry.position.text = "#" + string.Format("{0:n0}", currentPos);
          entry.playerName.text = boardEntry.playername;
          // Multiplier scores get one decimal and an x prefix, e.g. x2.5. Other types use grouped
          // whole numbers.
          if (this.type == LeaderboardType.bestMultiplier)
          {
            entry.score.text = "x" + string.Format("{0:n1}", boardEntry.score);
          }
          else
          {
            entry.score.text = string.Format("{0:n0}", boardEntry.score);
          }

          currentPos++;
          loadedItems++;
        }

        // Fill out empty space to preserve the height of the list.
        if (loadedItems > 0)
        {
          // With limit 10 and 4 entries, six fillers keep the list height.
          for (; loadedItems < this.limit; loadedItems++)
          {
            GameObject go = GameObject.Instantiate(UIManager.instance.playersLeaderboardFillerPrefab);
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
  }
}
