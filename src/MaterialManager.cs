/*
 * A scene-wide singleton that holds two wall materials for other code to read.
 */
using UnityEngine;

using Belvatia.Data.Singleton;

public class MaterialManager : SingletonExisting<MaterialManager>
{
  public Material matWallFormer;
  public Material matWallLatter;
}
