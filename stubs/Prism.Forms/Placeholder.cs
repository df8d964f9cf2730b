namespace Prism.Mvvm { }
