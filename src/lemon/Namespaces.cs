// Namespaces of the framework and the game that files open with a using directive but draw no type
// from: the types those files use live in lemon, lemon.flat and flatHeroes.
namespace lemon.action { }
namespace lemon.anim { }
namespace lemon.animation { }
namespace lemon.collision { }
namespace lemon.console { }
namespace lemon.fader { }
namespace lemon.GameState { }
namespace lemon.geometry { }
namespace lemon.id { }
namespace lemon.input { }
namespace lemon.language { }
namespace lemon.math { }
namespace lemon.pool { }
namespace lemon.runtime { }
namespace lemon.sputnik { }
namespace lemon.statistics { }
namespace lemon.storage { }
namespace lemon.text { }
namespace lemon.tutorial { }
namespace lemon.unity { }
namespace lemon.utils { }
namespace lemon.wrapper { }
namespace flatHeroes.Enemies { }
namespace flatHeroes.Maps { }
namespace flatHeroes.vfx { }
