/*
 * Rewrites the catalog index stored on projectile prefabs whose names start with "ArtiRework_", so
 * it matches each prefab's slot in ProjectileCatalog. IndexMember uses reflection once to find an
 * int member on ProjectileController whose name contains "catalogIndex". ReadIndex and WriteIndex
 * go through that member, returning -1 or false when it is missing or access fails.
 * SyncCatalogIndices gets the catalog size by reflection, walks every slot and writes the slot
 * number into any matching prefab whose stored index differs. When the size reads as 0, the loop
 * does nothing.
 */
using System;
using System.Reflection;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ArtificerRework {
  /// <summary>
  /// Repara los proyectiles en red. Las habilidades que clonan balas vanilla les copian el
  /// índice del catálogo ("catalogIndex"); aquí se corrige ese índice en nuestros prefabs
  /// para que coincida con su posición real en el catálogo.
  /// </summary>
  internal static class ProjectileFix {
    /// <summary>
    /// Covers public and non-public instance members.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
    private static MemberInfo indexMember;
    /// <summary>
    /// searched is set on the first call even when nothing matches, so a failed lookup is not
    /// retried and later calls return null.
    /// </summary>
    private static bool searched;

    private static MemberInfo IndexMember() {
      if (searched) {
        return indexMember;
      }
      searched = true;
      // Fields are checked before properties, and the first case-insensitive substring match of
      // type int wins.
      foreach (FieldInfo field in typeof(ProjectileController).GetFields(Any)) {
        if (field.Name.IndexOf("catalogIndex", StringComparison.OrdinalIgnoreCase) >= 0 && field.FieldType == typeof(int)) {
          indexMember = field;
          return field;
        }
      }
      foreach (PropertyInfo prop in typeof(ProjectileController).GetProperties(Any)) {
        if (prop.Name.IndexOf("catalogIndex", StringComparison.OrdinalIgnoreCase) >= 0 && prop.PropertyType == typeof(int) && prop.CanRead) {
          indexMember = prop;
          return prop;
        }
      }
      Log.Warn("ProjectileFix: ProjectileController no tiene ningún miembro 'catalogIndex'.");
      return null;
    }

    public static int ReadIndex(ProjectileController pc) {
      MemberInfo mi = IndexMember();
      // Returns -1 when there is no member or controller, and also when reading throws.
      if (mi == null || !pc) {
        return -1;
      }
      try {
        if (mi is FieldInfo fi) {
          return (int)fi.GetValue(pc);
        }
        if (mi is PropertyInfo pi) {
          return (int)pi.GetValue(pc);
        }
      } catch { }
      return -1;
    }

    private static bool WriteIndex(ProjectileController pc, int value) {
      MemberInfo mi = IndexMember();
      if (mi == null || !pc) {
        return false;
      }
      try {
        if (mi is FieldInfo fi) {
          fi.SetValue(pc, value);
          return true;
        }
        // A property is written only if it has a setter. Otherwise the method returns false.
        if (mi is PropertyInfo pi && pi.CanWrite) {
          pi.SetValue(pc, value);
          return true;
        }
      } catch (Exception ex) {
        Log.Warn("ProjectileFix: no pude escribir catalogIndex: " + ex.Message);
      }
      return false;
    }

    public static string NameOf(int index) {
      try {
        GameObject g = index >= 0 ? ProjectileCatalog.GetProjectilePrefab(index) : null;
        return g ? g.name : "?";
      } catch {
        return "?";
      }
    }

    private static int CatalogCount() {
      try {
        // Tries the static property projectilePrefabCount first, then the length of the static
        // array projectilePrefabs. Returns 0 when neither exists or reading throws.
        PropertyInfo countProperty = typeof(ProjectileCatalog).GetProperty("projectilePrefabCount", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        if (countProperty != null) {
          return (int)countProperty.GetValue(null);
        }
        FieldInfo fi = typeof(ProjectileCatalog).GetField("projectilePrefabs", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
        if (fi?.GetValue(null) is Array arr) {
          return arr.Length;
        }
      } catch (Exception ex) {
        Log.Warn("ProjectileFix: no pude leer el tamaño del catálogo: " + ex.Message);
      }
      return 0;
    }

    /// <summary>
    /// Corrige el índice escrito en nuestros prefabs. Nunca toca el catálogo.
    /// </summary>
    public static void SyncCatalogIndices() {
      int total = CatalogCount();
      int fixedCount = 0;
      int tagged = 0;
      for (int i = 0; i < total; i++) {
        GameObject g;
        try {
          g = ProjectileCatalog.GetProjectilePrefab(i);
        } catch {
          continue;
        }
        // Prefabs without a ProjectileController still count as tagged but are skipped.
        if (!g || !g.name.StartsWith("ArtiRework_")) {
          continue;
        }
        tagged++;
        ProjectileController pc = g.GetComponent<ProjectileController>();
        if (!pc) {
          continue;
        }
        int current = ReadIndex(pc);
        // fixedCount counts only successful writes. For example, a prefab in slot 12 holding 7
        // gets 12, and the log names the prefab in slot 7.
        if (current != i && WriteIndex(pc, i)) {
          fixedCount++;
          Log.Info($"ProjectileFix: '{g.name}' tenía catalogIndex={current} ({NameOf(current)}); corregido a {i}.");
        }
      }
      Log.Info($"ProjectileFix: catálogo={total} proyectiles, nuestros={tagged}, índices corregidos={fixedCount}.");
    }
  }
}
