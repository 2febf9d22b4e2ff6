# Builds the library and runs its tests.

.PHONY: build test

build:
	dotnet build Program.csproj

test:
	dotnet test tests/Program.Tests.csproj
