/*
 * Load detail levels, and a contract for named, Guid-identified objects that save themselves and
 * report success.
 */
using System;

namespace Priveria.PhotoMill.Model {
  public enum PersistentObjectLoadDetail { 
    None, Summary, Full
  }

  public interface IPersistentObject {
    Guid Id { get; set; }

    string Name { get; set; }

    bool Save();
  }
}
