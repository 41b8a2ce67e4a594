// Stands in for namespaces of the original project that the scripts import (`using`) but whose classes are not in
// this script folder, and that the importing files use nothing from. Declared empty, so that the imports resolve.
// None of these names is used elsewhere as a simple name that the namespace would shadow (checked over src/).

namespace Assets.Scripts.APIs { }
namespace Assets.Scripts.Avatar { }
namespace Assets.Scripts.Extensions { }
namespace Assets.Scripts.UI { }
namespace Avatar { }
namespace Common { }
namespace Network { }

namespace DraroZo.Analytics.Events { }
namespace DraroZo.AvatarProject.Services { }
namespace DraroZo.AWS.Models { }
namespace DraroZo.Inventory { }
namespace DraroZo.ItemManagement { }
namespace DraroZo.Linking { }
namespace DraroZo.Notifications { }
namespace DraroZo.ServerConfig.Statics { }
namespace DraroZo.Utils { }

namespace DraroZo.Avatar.Analytics { }
namespace DraroZo.Avatar.Animation { }
namespace DraroZo.Avatar.Animations { }
namespace DraroZo.Avatar.BuildingActivity { }
namespace DraroZo.Avatar.Buildings { }
namespace DraroZo.Avatar.Communication { }
namespace DraroZo.Avatar.Config { }
namespace DraroZo.Avatar.Configs { }
namespace DraroZo.Avatar.Cutscenes { }
namespace DraroZo.Avatar.Data.Config { }
namespace DraroZo.Avatar.Data.Runtime { }
namespace DraroZo.Avatar.Data.Services { }
namespace DraroZo.Avatar.Environment { }
namespace DraroZo.Avatar.Managers { }
namespace DraroZo.Avatar.MapElements.Buildings { }
namespace DraroZo.Avatar.Networking { }
namespace DraroZo.Avatar.SocialFeatures.ViewFriendFarm { }
namespace DraroZo.Avatar.Spawnable { }
namespace DraroZo.Avatar.State { }
namespace DraroZo.Avatar.UI.Screens { }
namespace DraroZo.Avatar.VFX { }

namespace DraroZo.Services.Common { }
namespace DraroZo.Services.FeatureManager { }
namespace DraroZo.Services.Server.CoreServices { }
