global using Shared;
