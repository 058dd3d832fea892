/*
 * Provides the smallest concrete BaseEntity for tests. The serialization hooks return null or
 * zero, while persisting, merging and repository access throw NotImplementedException. It can
 * therefore be instantiated, but only where those four members are never called.
 */
using System;
using Vortal.CommonLibrary.Common;
using Vortal.CommonLibrary.Entities;
using Vortal.CommonLibrary.Serialization;

namespace QuateZo.Tests
{
  public class TestBaseEntity : BaseEntity
  {
    public override XmlSerializationConfig GetDefaultXmlSerializationConfiguration()
    {
      return null;
    }

    public override String GetXmlSerializationElementName()
    {
      return null;
    }

    public override int GetSerializationTypeCode()
    {
      return 0;
    }

    public override void Persist()
    {
      throw new NotImplementedException();
    }

    public override bool AutoMergeIsPossible(BaseEntity entityToMergeTo)
    {
      throw new NotImplementedException();
    }

    public override void MergeVersions(BaseEntity entityToMergeTo)
    {
      throw new NotImplementedException();
    }

    public override Repository GetRepository()
    {
      throw new NotImplementedException();
    }
  }
}
