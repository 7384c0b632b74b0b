using System;
namespace NordeRixSuiteForms{public interface IRegisteredHomePageControl{void SetHomePageId(Guid homePageId);}}
