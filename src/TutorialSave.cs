/*
 * Serialisable pair of location and sector names with value equality and copying.
 */
using System;
using Newtonsoft.Json;


[JsonObject]
public class TutorialSave : ICloneable
{
  public static string TutorialSaveName = "TutorialSave";
  public string locationModel;
  public string sectorModel;

  public TutorialSave()
  {
  }

  public TutorialSave(string location, string sector)
  {
    sectorModel = sector;
    locationModel = location;
  }

  public override bool Equals(object obj)
  {
    TutorialSave other = obj as TutorialSave;
    if (other == null)
      return false;

    if (locationModel == other.locationModel && sectorModel == other.sectorModel)
      return true;

    return false;
  }

  public override int GetHashCode()
  {
    // Both fields must be non-null here, because GetHashCode is called on each of them.
    return locationModel.GetHashCode() ^ sectorModel.GetHashCode();
  }

  public object Clone()
  {
    // Strings are immutable, so copying the references gives an independent clone.
    return new TutorialSave() { locationModel = locationModel, sectorModel = sectorModel };
  }
}
